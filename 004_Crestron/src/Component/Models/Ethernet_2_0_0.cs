/*
 * Base of the Ethernet version chain and the shape its JSON is read into. It holds device-wide
 * flags and names plus a list of adapters, and each adapter has port assignments, IPv4 and IPv6
 * settings and a VLAN. Upscale and Downscale here return their input untouched, so the recursion
 * in every derived level ends here.
 */
using Crestron.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace Crestron.Component.Models
{
    public class Ethernet_2_0_0 : ObjectVersion
    {
        private string CurrentVersion = "2.0.0";

        public bool? IsEnabled { get; set; }

        public bool? AutoNegotiationEnabled { get; set; }

        public bool? IsIcmpPingEnabled { get; set; }

        public bool? IsTcpKeepAliveEnabled { get; set; }

        public string HostName { get; set; }

        public string DomainName { get; set; }

        public bool? EncryptConnection { get; set; }

        /// <summary>
        /// Adapters is indexed by position: the version converters only touch entries 0 and 1.
        /// </summary>
        public List<Adapter> Adapters { get; set; }

        /// <summary>
        /// End of the Upscale recursion; returns the same JObject instance unchanged.
        /// </summary>
        public virtual JObject Upscale(JObject originalObject)
        {
            return originalObject;
        }

        public virtual JObject Downscale(JObject originalObject)
        {
            return originalObject;
        }
    }

    public class Adapter
    {
        [DeviceReadonly]
        public string Name { get; set; }

        private string _MACAddress = null;

        [DeviceReadonly]
        public string MACAddress
        {
            get
            {
                // Lower-cased on both set and get, while null or empty is returned as is, so
                // "AB-CD" reads back as "ab-cd".
                return !string.IsNullOrEmpty(this._MACAddress) ? this._MACAddress.ToLower() : this._MACAddress;
            }

            set
            {
                this._MACAddress = !string.IsNullOrEmpty(value) ? value.ToLower() : value;
            }
        }

        [DeviceReadonly]
        public string AddressSchema { get; set; }

        public bool? IsAdapterEnabled { get; set; }

        [DeviceReadonly]
        public bool? LinkStatus { get; set; }

        public List<PortAssigment> PortAssignments { get; set; }

        public IPAddr IPv4 { get; set; }

        [DeviceReadonly]
        public IPAddr IPv6 { get; set; }

        public Vlan Vlan { get; set; }
    }

    public class PortAssigment
    {
        public string Name { get; set; }

        public bool? IsEnabled { get; set; }

        public List<uint> PortNumbers { get; set; }
    }

    public class IPAddr
    {
        [DeviceReadonly]
        public List<Addresses> Addresses { get; set; }

        public List<Addresses> StaticAddresses { get; set; }

        public string StaticDefaultGateway { get; set; }

        [DeviceReadonly]
        public string DefaultGateway { get; set; }

        [DeviceReadonly]
        public List<string> DnsServers { get; set; }

        public List<string> StaticDns { get; set; }

        public bool? IsDhcpEnabled { get; set; }
    }

    public class Addresses
    {
        public string Address { get; set; }

        public string SubnetMask { get; set; }
    }

    public class Vlan
    {
        public bool? isVlanDhcpEnabled { get; set; }

        public bool? isStaticVlanEnabled { get; set; }

        public string VlanTag { get; set; }
    }
}
