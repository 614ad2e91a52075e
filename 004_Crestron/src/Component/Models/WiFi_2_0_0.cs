using Crestron.Utilities;
using Crestron.Utilities.VersionComparison;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Microsoft.Azure.Documents;

namespace Crestron.Component.Models
{
    /// <summary>
    /// A contains control points that are called on a device with at least one wifi interface
    /// </summary>
    [DatabaseDocument]
    public class WiFi_2_0_0 : DevicePropertyDocument
    {
        string CurrentVersion = "2.0.0";

        /// <summary>
        /// Enabled for bootable kernel and will be threfore enabled for services such as airmedia etc with legacy firmwares (+1 yr)
        /// </summary>
        public bool? IsEnabled { get; set; }

        /// <summary>
        /// SSID of AP/wifi that has been connected to.
        /// </summary>
        public string WirelessNetworkId { get; set; }

        /// <summary>
        /// WEP, WPA, WPA2 etc
        /// </summary>
        public string EncryptionType { get; set; }

        /// <summary>
        /// Password of AP that has been connected to. Hidden for determinism
        /// </summary>
        [Encrypt]
        public string WirelessNetworkPassword { get; set; }

        /// <summary>
        /// Upscale payload
        /// </summary>
        /// <param name="originalObject"></param>
        /// <returns></returns>
        public virtual JObject Upscale(JObject originalObject)
        {
            // No version check: any input is round-tripped through this type, dropping members it
            // does not declare and writing nulls for missing ones.
            var v1Obj = JsonConvert.DeserializeObject<WiFi_2_0_0>(originalObject.ToString());
            return JObject.FromObject(v1Obj);
        }

        /// <summary>
        /// downscale payload
        /// </summary>
        /// <param name="originalObject"></param>
        /// <returns></returns>
        public virtual JObject Downscale(JObject originalObject)
        {
            // Lowest downscale target; newer WiFi versions end here once their own version check
            // fails, leaving only 2.0.0 members and those inherited from DevicePropertyDocument.
            var typedObj = JsonConvert.DeserializeObject<WiFi_2_0_0>(originalObject.ToString());
            return JObject.Parse(JsonConvert.SerializeObject(typedObj));
        }
    }
}
