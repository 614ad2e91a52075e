using Crestron.Component.Models;
using System.Collections.Generic;

namespace Crestron.Utilities.Models.ObjectComponents.IpTableV2
{
    /// <summary>
    /// Extends IpTableEntry with descriptive fields only. All of them are strings, so none is
    /// checked for format here.
    /// </summary>
    public class EntryObject : IpTableEntry
    {
        /// <summary>
        /// Type of device
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Device ID object
        /// </summary>
        public string DeviceId { get; set; }

        /// <summary>
        /// Description string object
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// connection type object 
        /// </summary>
        public string ConnectionType { get; set; }

        /// <summary>
        /// Device model
        /// </summary>
        public string Model { get; set; }
    }
    /// <summary>
    /// MaxEntries is a string, so it must be parsed before it can be compared with the number of
    /// Entries. EntriesCurrentKeyList and Entries are separate members, and nothing here keeps the
    /// list in step with the dictionary keys.
    /// </summary>
    public class IpTableV2 : DevicePropertyDocument
    {
        /// <summary>
        /// MaxEntries string object
        /// </summary> 
        public string MaxEntries { get; set; }

        /// <summary>
        /// EncryptConnection string object
        /// </summary> 
        public bool? EncryptConnection { get; set; }

        /// <summary>
        /// Username string object
        /// </summary> 
        public string Username { get; set; }

        /// <summary>
        /// Password string object
        /// </summary> 
        [Password(), Encrypt()]
        public string Password { get; set; }

        /// <summary>
        /// IsReadOnly string object
        /// </summary> 
        public bool? IsReadOnly { get; set; }

        /// <summary>
        /// Entries List object
        /// </summary> 
        public List<string> EntriesCurrentKeyList { get; set; }

        /// <summary>
        /// Entries List object
        /// </summary> 
        public GenericDictionary<string, EntryObject> Entries { get; set; }

        /// <summary>
        /// Control System Ip Table object
        /// </summary> 
        public ControlSystemMasterIpTable ControlSystemMasterIpTable { get; set; }

        /// <summary>
        /// Private, so it cannot be reached through the public properties.
        /// </summary>
        private string CurrentVersion = "2.0.0";
    }
}
