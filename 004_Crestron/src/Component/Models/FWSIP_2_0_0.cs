using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Crestron.Utilities;

namespace Crestron.Component.Models
{
    /// <summary>
    /// Represents the class used to encapsulate the room SIP information.
    /// </summary>
    public class FWSIP_2_0_0 : DevicePropertyDocument
    {
        private string CurrentVersion = "2.0.0";

        /// <summary>
        /// Whether or not the SIP collaboration is enabled.
        /// </summary>
        public bool? IsEnabled { get; set; }
        
        /// <summary>
        /// The SIP port used to connect to the SIP server.
        /// </summary>
        public uint? Port { get; set; }
        
        /// <summary>
        /// The proxy server URL used to connect to the SIP server.
        /// </summary>
        public string ProxyServer { get; set; }

        /// <summary>
        /// SIP server user name.
        /// </summary>
        public string ServerUsername { get; set; }

        /// <summary>
        /// True if there is a SIP connection with the server;
        /// False if the SIP server is not available.
        /// </summary>
        public bool? SipServerStatus { get; set; }

        /// <summary>
        /// The SIP server name.
        /// </summary>
        public string ServerName { get; set; }

        /// <summary>
        /// The name server used to connect to the SIP server.
        /// </summary>
        public string NameServer { get; set; }

        /// <summary>
        /// The transport type used to connect to the SIP server.
        /// </summary>
        public string TransportType { get; set; }

        /// <summary>
        /// Ethernet adapters to use, valid values are Control Ethernet and AVLAN IDs
        /// </summary>
        public List<string> EthernetAdaptersToUse { get; set; }

        /// <summary>
        /// SIP server local extension.
        /// </summary>
        public string LocalExt { get; set; }
        
        /// <summary>
        /// The public IP address used to connect to the SIP server.
        /// </summary>
        public string ServerIpAddress { get; set; }
        
        /// <summary>
        /// The password used to connect to the SIP server.
        /// </summary>
        [Encrypt]
        [Password]        
        public string ServerPassword { get; set; }                
        
        /// <summary>
        /// The realm used to connect to the SIP server.
        /// </summary>
        public string ServerRealm { get; set; }

        /// <summary>
        /// Bottom of the SIP downscale chain. It returns only the 2.0.0 properties, whatever the
        /// Version field holds.
        /// </summary>
        public virtual JObject Downscale(JObject originalObject)
        {
            var result = JsonConvert.DeserializeObject<FWSIP_2_0_0>(originalObject.ToString());
            return JObject.FromObject(result);
        }

        /// <summary>
        /// Works on raw JSON, not on this instance. A missing or null IsEnabled counts as off, and
        /// so does a value whose text is "false" in any letter case. Any other value, such as 0,
        /// leaves the fields in place.
        /// </summary>
        public virtual JObject SanitizeDependencies(JObject originalObject)
        {
            var token = originalObject.SelectToken("IsEnabled");

            if (!(token != null && token.Type != JTokenType.Null)
                || token.ToString().ToLower() == "false")
            {
                // Fields are set to JSON null rather than removed, so the keys stay in the output.
                originalObject["Port"] = null;
                originalObject["ProxyServer"] = null;
                originalObject["ServerUsername"] = null;
                originalObject["SipServerStatus"] = null;
                originalObject["ServerName"] = null;
                originalObject["NameServer"] = null;
                originalObject["TransportType"] = null;
                originalObject["EthernetAdaptersToUse"] = null;
                originalObject["LocalExt"] = null;
                originalObject["ServerIpAddress"] = null;
                originalObject["ServerPassword"] = null;
                originalObject["ServerRealm"] = null;
            }

            return originalObject;
        }
    }
}
