/*
 * Stores SNMP settings as nullable switches, name/version string pairs for the auth and privacy
 * protocol options, and a string-keyed dictionary of Managers entries. Each nullable bool reads as
 * null when its JSON member is absent.
 */
using System.Collections.Generic;
using Crestron.Utilities;
using Crestron.Utilities.Models.ObjectComponents.SnmpConfiguration;

namespace Crestron.Component.Models
{
    [DatabaseDocument]
    public class SnmpConfiguration : DevicePropertyDocument
    {
        private string CurrentVersion = "2.0.0";

        public bool? IsEnabled { get; set; }

        public bool? IsTrapSupportEnabled { get; set; }

        public bool? IsAllowAllManagersEnabled { get; set; }

        public bool? Wipe { get; set; }

        public string SnmpAuthProtocolsOptionsName { get; set; }

        public string SnmpAuthProtocolsOptionsVersion { get; set; }

        public string SnmpPrivacyProtocolsOptionsName { get; set; }

        public string SnmpPrivacyProtocolsOptionsVersion { get; set; }

        public Dictionary<string, Managers> Managers { get; set; }
    }
}
