/*
 * Describes one indexed log file and wraps a page of log files with their total.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Crestron.Utilities.SearchService
{
    public class IndexedLogFileInfo
    {
        public string Id { get; set; }
        public string AccountId { get; set; }
        public string cid { get; set; }
        public string groupId { get; set; }
        public string Name { get; set; }
        public long Size { get; set; }
        public DateTime? LogFileTimeStamp { get; set; }
    }

    public class IndexedLogFileInfoData
    {
        public IndexedLogFileInfoData(int nLogFiles, IEnumerable<IndexedLogFileInfo> logFiles)
        {
            TotalLogFiles = nLogFiles;
            // Copies the sequence into a new list; a null sequence throws. Unlike the other data
            // wrappers, the properties stay publicly settable.
            LogFiles = logFiles.ToList();
        }

        public List<IndexedLogFileInfo> LogFiles { get; set; }

        public int TotalLogFiles { get; set; }

    }
}
