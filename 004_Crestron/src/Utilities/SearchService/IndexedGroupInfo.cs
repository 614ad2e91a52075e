/*
 * Wraps group query results with their total, and describes one indexed group record.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Crestron.Utilities.SearchService
{
    public class IndexedGroupsData
    {
        public IndexedGroupsData(int ngroups, List<IndexedGroupInfo> groups)
        {
            TotalGroups = ngroups;
            // The constructor copies the list with ToList, so a null groups argument throws
            // ArgumentNullException.
            Groups = groups.ToList();
        }

        public List<IndexedGroupInfo> Groups { get; private set; }

        public int TotalGroups { get; private set; }
    }

    public class IndexedGroupInfo
    {
        public string AccountId { get; set; }
        public string Id { get; set; }
        public string GroupParentId { get; set; }
        public string GroupName { get; set; }
        public string GroupLocation { get; set; }
        public string GroupType { get; set; }
        public string Type { get; set; }
        public List<string> Services { get; set; }
        public string LastModified { get; set; }
    }
}
