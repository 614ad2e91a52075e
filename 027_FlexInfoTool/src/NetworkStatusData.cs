/*
 * Json.NET model of a device's network status: each property maps one snake_case key of the reply,
 * wired settings first and Wi-Fi settings after. It holds no logic, and values arrive as sent.
 * Because of NullValueHandling.Ignore, a null in the reply leaves the property at its default
 * instead of failing. For the bool flags, that default is false.
 */
namespace FlexInfoTool
{
    public class NetworkStatusData
    {
        /// <summary>
        /// Hostname and domain arrive as separate keys, and nothing here joins them into a full
        /// name.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("hostname", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Hostname { get; set; }

        [Newtonsoft.Json.JsonProperty("domain", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Domain { get; set; }

        [Newtonsoft.Json.JsonProperty("dns1", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string DNS1 { get; set; }

        [Newtonsoft.Json.JsonProperty("dns2", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string DNS2 { get; set; }

        /// <summary>
        /// This flag, like the other bools, reads false both when the reply says false and when the
        /// key is missing or null. A false value alone therefore does not prove the device reported
        /// it.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("dhcp", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool DHCP { get; set; }

        [Newtonsoft.Json.JsonProperty("ip", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string IpAddress { get; set; }

        [Newtonsoft.Json.JsonProperty("mask", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string IpMask { get; set; }

        [Newtonsoft.Json.JsonProperty("gateway", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string DefGateway { get; set; }

        [Newtonsoft.Json.JsonProperty("mac", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string MacAddress { get; set; }

        [Newtonsoft.Json.JsonProperty("link_active", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool LinkActive { get; set; }

        [Newtonsoft.Json.JsonProperty("proxy", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Proxy { get; set; }

        [Newtonsoft.Json.JsonProperty("vlan_dhcp", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool VLanDHCP { get; set; }

        [Newtonsoft.Json.JsonProperty("vlan_static", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool VLanStatic { get; set; }

        /// <summary>
        /// vlan_tag is kept as a string even though the VLAN on/off flags beside it are bools.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("vlan_tag", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string VLanTag { get; set; }

        [Newtonsoft.Json.JsonProperty("cdp", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool CDP { get; set; }

        [Newtonsoft.Json.JsonProperty("lldp", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool LLDP { get; set; }

        /// <summary>
        /// The JSON key starts with a digit, which a C# identifier cannot, so the property carries
        /// an N prefix while the attribute keeps the real key.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("802_1x", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool N802_1X { get; set; }

        //WiFi Data

        [Newtonsoft.Json.JsonProperty("wifi_status", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool WiFi_Status { get; set; }

        [Newtonsoft.Json.JsonProperty("wifi_ip", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string WiFi_IpAddress { get; set; }

        [Newtonsoft.Json.JsonProperty("wifi_mask", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string WiFi_IpMask { get; set; }

        [Newtonsoft.Json.JsonProperty("wifi_gateway", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string WiFi_DefaultGateway { get; set; }

        /// <summary>
        /// Unlike the wired DHCP flag, wifi_dhcp is declared as a string, so callers compare text
        /// rather than test a bool.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("wifi_dhcp", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string WiFi_DHCP { get; set; }

        [Newtonsoft.Json.JsonProperty("wifi_dns1", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string WiFi_DNS1 { get; set; }

        [Newtonsoft.Json.JsonProperty("wifi_dns2", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string WiFi_DNS2 { get; set; }

        [Newtonsoft.Json.JsonProperty("wifi_mac", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string WiFi_MacAddress { get; set; }
    }
}
