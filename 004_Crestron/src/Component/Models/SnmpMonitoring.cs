/*
 * Describes SNMP polling: port, community name, version, auth and privacy protocols, two password
 * strings marked Encrypt and Password, and a string-keyed map of OID entries.
 */
using System.Collections.Generic;
using Crestron.Utilities;

namespace Crestron.Component.Models
{
    [DatabaseDocument]
    public class SnmpMonitoring : DevicePropertyDocument
    {
        public int? Port { get; set; }

        public string CommunityName { get; set; }

        public string SnmpVersion { get; set; }

        public string SnmpAuthProtocol { get; set; }

        public string SnmpPrivacyProtocol { get; set; }

        [Encrypt, Password]
        public string SecurityPassword { get; set; }

        [Encrypt, Password]
        public string PrivacyPassword { get; set; }

        public Dictionary<string, OIDEntryObject> OidEntries { get; set; }
    }

    /// <summary>
    /// Each OID entry holds its name, description and value as strings, plus a nullable IsDeleted
    /// flag.
    /// </summary>
    public class OIDEntryObject
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string Value { get; set; }
        public bool? IsDeleted { get; set; }
    }
}
