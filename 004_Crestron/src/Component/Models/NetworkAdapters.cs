/*
 * Network adapter settings model: host name, ping and keep-alive flags, DNS servers under IPv4,
 * and adapters keyed by string.
 */
using Crestron.Utilities;
using Crestron.Utilities.Models;
using System.Collections.Generic;

namespace Crestron.Component.Models
{
    public class DnsSettings
    {
        public IPv4 IPv4  { get; set;}
    }

    public class IPv4
    {
        /// <summary>
        /// The device-reported servers are marked DeviceReadonly, while StaticDns beside them
        /// carries no such mark.
        /// </summary>
        [DeviceReadonly]
        public List<string> DnsServers { get; set;}
        public List<string> StaticDns { get; set;}
    }

    ///  <summary >
    ///  Model for device property NetworkAdapters
    ///  </summary>
    [DatabaseDocument]
    public class NetworkAdapters : DevicePropertyDocument
    {   
        #region NetworkAdapters


        public DnsSettings DnsSettings { get; set;}

        public Dictionary<string, Crestron.Utilities.Models.ObjectComponents.NetworkAdapters.Adapter.Adapter> Adapters { get;set;}

        // variables
        public string HostName { get; set;}
        /// <summary>
        /// Nullable flags let a value be absent rather than false.
        /// </summary>
        public bool? IsIcmpPingEnabled { get; set;}
        public bool? IsTcpKeepAliveEnabled { get; set;}

        // Read Only Variables
        [DeviceReadonly]
        public string IgmpVersion { get; set;}

        #endregion
    }
}
