/*
 * Unlike RemoteWebConnection in the sibling namespace, this document keeps its devices in a plain
 * Dictionary, and the retry time sits on each entry. Each entry also adds a friendly name, an
 * occupancy sensor status and device info. The two RemoteDevices classes share a name but are
 * distinct types, so code that uses both must qualify them by namespace.
 */
using Crestron.Component.Models;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Crestron.Utilities.Models.ObjectComponents.RemoteWebConnectionV2
{
    [DatabaseDocument]
    public class RemoteWebConnectionV2 : DevicePropertyDocument
    {
        public Dictionary<string, RemoteDevices> RemoteDevices { get; set; }
    }

    public class RemoteDevices : GenericDictionaryEntry
    {
	    public string RemoteWebAddress { get; set; }

	    public string ModelName { get; set; }

	    public string Username { get; set; }

	    [Encrypt]
	    [Password]
	    public string Password { get; set; }

	    public string RemoteId { get; set; }

	    [DeviceReadonly]
	    public string PairedStatus { get; set; }

        public string FriendlyName { get; set; }

        public OccupancySensors OccupancySensor { get; set; }

        public DeviceInfo DeviceInfo { get; set; }

        /// <summary>
        /// The retry time is set per entry here. It is an int?, so an entry without one holds null.
        /// </summary>
        public int? ConnectionRetryTimeInMins { get; set; }
    }

    public class OccupancySensors
    {
        public string Status { get; set; }
    }
}
