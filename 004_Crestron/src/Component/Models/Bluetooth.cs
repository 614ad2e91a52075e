/*
 * Top of the Bluetooth version chain at 2.2.0 and the class stored as a database document. Upscale
 * and Downscale defer to Bluetooth_2_1_0 for anything older than 2.2.0. SanitizeDependencies
 * clears BeaconingMode when Bluetooth is off, then runs the older rules, which also clear
 * beaconing, pairing, name and button fields.
 */
using Crestron.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System;
using static Crestron.Utilities.VersionComparison.CompareVersionsExtension;

namespace Crestron.Component.Models
{
    [DatabaseDocument]
    public class Bluetooth : Bluetooth_2_1_0
    {
        private string CurrentVersion { get; set; } = "2.2.0";

        public string BeaconingMode { get; set; }

        public override JObject Upscale(JObject originalObject)
        {
            string version = (string)originalObject.SelectToken("Version");
            // Ordered Compare, unlike the Equals checks in the older Bluetooth steps, so a newer
            // Version such as "2.3.0" also returns unchanged.
            if (!string.IsNullOrEmpty(version) && version.Compare(CurrentVersion) >= 0)
                return originalObject;

            // Reshaped as Bluetooth; BeaconingMode has no older source and stays null.
            Bluetooth tempResult = JsonConvert.DeserializeObject<Bluetooth>(base.Upscale(originalObject).ToString());
            return JObject.Parse(JsonConvert.SerializeObject(tempResult));
        }

        public override JObject Downscale(JObject originalObject)
        {
            string version = (string)originalObject.SelectToken("Version");
            if (!string.IsNullOrEmpty(version) && version.Compare(CurrentVersion) >= 0)
            {
                Bluetooth bluetooth = JsonConvert.DeserializeObject<Bluetooth>(originalObject.ToString());
                return JObject.FromObject(bluetooth);
            }
            // Versions below 2.2.0, or missing, go to the 2.1.0 step.
            return base.Downscale(originalObject); //Downscaling 2_1_0 object
        }

        public override JObject SanitizeDependencies(JObject originalObject)
        {
            JToken isEnabled = originalObject.SelectToken("IsEnabled");
            if (isEnabled == null || isEnabled.Type == JTokenType.Null || isEnabled.ToString().ToLower() == "false")
            {
                originalObject["BeaconingMode"] = null;
            }
            // Running this rule before the base is harmless: none of the rules changes IsEnabled,
            // which each of them reads.
            return base.SanitizeDependencies(originalObject);
        }

    }
}
