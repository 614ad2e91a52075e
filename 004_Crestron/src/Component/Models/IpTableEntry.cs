/*
 * One row of an IP table, stored as a generic dictionary entry with a nullable port;
 * ClientIpTableEntry adds nothing to it and fills IpTable_2_2_0.Entries.
 */
using Crestron.Utilities;
using Crestron.Utilities.Models;

namespace Crestron.Component.Models
{
    ///  <summary>
    ///  Entry of the IpTable
    ///  </summary>
    public class IpTableEntry : GenericDictionaryEntry
    {
        #region IpTableEntry
        public string IpId { get; set; }
        public string Address { get; set; }
        public int? Port { get; set; }
        public string Status { get; set; }
        public string ProgramInstanceId { get; set; }
        #endregion
    }
}
