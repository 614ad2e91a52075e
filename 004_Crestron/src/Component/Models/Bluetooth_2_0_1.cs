/*
 * Adds the 2.0.1 Bluetooth step with a pairing mode and a pairing timeout. Its version checks use
 * exact string equality, so only a Version of exactly "2.0.1" is left alone or kept as 2.0.1.
 * SanitizeDependencies clears both pairing fields when Bluetooth is off, clears the timeout when
 * another pairing mode is set, then applies the 2.0.0 rules.
 */
using Crestron.Utilities.Models.ObjectComponents.FeatureConfig;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System;
using static Crestron.Utilities.VersionComparison.CompareVersionsExtension;

namespace Crestron.Component.Models
{
    public class Bluetooth_2_0_1 : Bluetooth_2_0_0
    {
        /// <summary>
        /// Private per class; the subclasses keep their own version strings.
        /// </summary>
        private string CurrentVersion { get; set; } = "2.0.1";

        public string PairingMode { get; set; }

        /// <summary>
        /// The duration in minutes for pairing if PairingMode is set to Timeout.
        /// </summary>
        public int? IdleDisconnectTimeMinutes { get; set; }

        public override JObject Upscale(JObject originalObject)
        {
            string version = (string)originalObject.SelectToken("Version");
            // Exact match: only "2.0.1" returns early; any other Version, even "2.0.01", is
            // rebuilt through the 2.0.0 step and reshaped as 2.0.1.
            if (version != null && version.Equals(CurrentVersion))
                return originalObject; 

            Bluetooth_2_0_1 bluetooth = JsonConvert.DeserializeObject<Bluetooth_2_0_1>(base.Upscale(originalObject).ToString());
            return JObject.Parse(JsonConvert.SerializeObject(bluetooth));
        }

        public override JObject Downscale(JObject originalObject)
        {
            string version = (string)originalObject.SelectToken("Version");
            // Reached from Bluetooth_2_1_0 only after its own "2.1.0" match failed, so "2.1.0"
            // never gets here.
            if (!string.IsNullOrEmpty(version) && version.Equals(CurrentVersion))
            {
                Bluetooth_2_0_1 bluetooth = JsonConvert.DeserializeObject<Bluetooth_2_0_1>(originalObject.ToString());
                return JObject.FromObject(bluetooth); 
            }
            return base.Downscale(originalObject);  //Downscaling 2_0_0 object
        }

        public override JObject SanitizeDependencies(JObject originalObject)
        {
            JToken isEnabled = originalObject.SelectToken("IsEnabled");
            if (isEnabled == null || isEnabled.Type == JTokenType.Null || isEnabled.ToString().ToLower() == "false")
            {
                originalObject["PairingMode"] = null;
                originalObject["IdleDisconnectTimeMinutes"] = null;
            }
            else if (isEnabled.ToString().ToLower() == "true")
            {
                JToken pairingMode = originalObject.SelectToken("PairingMode");
                // A missing or null PairingMode keeps IdleDisconnectTimeMinutes; only a set mode
                // other than "timeout", in any case, clears it.
                if (pairingMode != null && pairingMode.Type != JTokenType.Null && pairingMode.ToString().ToLower() != "timeout")
                {
                    originalObject["IdleDisconnectTimeMinutes"] = null;
                }
            }
            // The 2.0.0 rules then clear FriendlyName and EnableButtons under the same off
            // condition.
            return base.SanitizeDependencies(originalObject);
        }

    }
}
