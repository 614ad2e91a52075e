/*
 * Holds six lists of string keys, two Programs_IpTable values, two flags and a slot string as
 * settable properties with no behaviour, so they can be passed around as one object.
 */
using Crestron.Component.Models;
using System.Collections.Generic;

namespace Crestron.Utilities.DictionaryComparer
{
    internal class DeviceSlotIpTableDetails
    {
        /// <summary>
        /// Each list and table starts out null, and each flag false, until a caller assigns it.
        /// </summary>
        public List<string> outputIpTableEntryKeys { get; set; }
        public List<string> devicestateIpTableEntryKeys { get; set; }
        public List<string> originalDeviceIpTableEntryKeys { get; set; }
        public List<string> addedEntriesKeys { get; set; }
        public List<string> updatedEntriesKeys { get; set; }
        public List<string> deletedEntriesKeys { get; set; }
        public List<string> allCurrentEntries { get; set; }
        public Programs_IpTable deviceStateIpTable { get; set; }
        public Programs_IpTable outputDeviceIpTable { get; set; }
        public bool dictionaryEntriesModified { get; set; }
        public bool nonDicitonaryIpTableChangesExist { get; set; }
        public string slot { get; set; }
    }
}
