/*
 * One SNMP manager entry: its address, version, write permission, auth and privacy protocols, and
 * two passwords marked [Encrypt] and [Password]. ErrorDescription, IsValid and IsDeleted hold
 * status alongside the settings. The version and both protocols are free strings with no enforced
 * set of values.
 */
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;

namespace Crestron.Utilities.Models.ObjectComponents.SnmpConfiguration
{

	public class Managers
    {
        public string CommunityOrUserName { get; set; }

        public string Address { get; set; }

        public string SnmpVersion { get; set; }

        public bool? IsWriteAllowed { get; set; }

        public string SnmpAuthProtocol { get; set; }

        [Encrypt]
        [Password]
        public string SecurityPassword { get; set; }

        public string SnmpPrivacyProtocol { get; set; }

        [Encrypt]
        [Password]
        public string PrivacyPassword { get; set; }

        public string ManagerName { get; set; }

        public string ErrorDescription { get; set; }

        public bool? IsValid { get; set; }

        public bool? IsDeleted { get; set; }
    }


}
