/*
 * A document marked [DatabaseDocument] that holds remote devices in a GenericDictionary keyed by
 * string. It also holds a list of current keys and a single retry time at document level. The
 * model does not tie RemoteDeviceCurrentKeyList to the dictionary's actual keys.
 */
using Crestron.Component.Models;
using System.Collections.Generic;

namespace Crestron.Utilities.Models.ObjectComponents.RemoteWebConnection
{
    [DatabaseDocument]
    public class RemoteWebConnection : DevicePropertyDocument
    {
        public List<string> RemoteDeviceCurrentKeyList { get; set; }

        public int? ConnectionRetryTimeInMins { get; set; }

        public GenericDictionary<string, RemoteDevices> RemoteDevices { get; set; }
    }

    public class RemoteDevices : GenericDictionaryEntry
	{
        public string RemoteWebAddress { get; set; }

	    public string ModelName { get; set; }

	    public string Username { get; set; }

	    /// <summary>
	    /// The Encrypt and Password attributes apply only to this member of the entry.
	    /// </summary>
	    [Encrypt]
	    [Password]
        public string Password { get; set; }

	    public string RemoteId { get; set; }

	    [DeviceReadonly]
	    public string PairedStatus { get; set; }
	}
}
