/*
 * Adds the 2.1.0 Bluetooth step with a beaconing enable flag. Like 2.0.1 it matches versions by
 * exact string: "2.1.0" is kept, anything else goes to the 2.0.1 step. SanitizeDependencies clears
 * the beaconing flag when Bluetooth is off and then applies the older rules.
 */
using Crestron.Component.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System;
using static Crestron.Utilities.VersionComparison.CompareVersionsExtension;

namespace Crestron.Component.Models
{
    public class Bluetooth_2_1_0 : Bluetooth_2_0_1
    {
        private string CurrentVersion { get; set; } = "2.1.0";

        public bool? IsBeaconingEnabled { get; set; }

        public override JObject Upscale(JObject originalObject)
        {
            string version = (string)originalObject.SelectToken("Version");
            // Trace from Bluetooth.Upscale with Version "2.0.1": this match fails, the 2.0.1 step
            // returns the input unchanged, and the line below reshapes it with IsBeaconingEnabled
            // null.
            if (version != null && version.Equals(CurrentVersion))
                return originalObject;

            Bluetooth_2_1_0 bluetooth = JsonConvert.DeserializeObject<Bluetooth_2_1_0>(base.Upscale(originalObject).ToString());
            return JObject.Parse(JsonConvert.SerializeObject(bluetooth));
        }

        public override JObject Downscale(JObject originalObject)
        {
            string version = (string)originalObject.SelectToken("Version");
            // Missing, empty or any Version other than "2.1.0" goes to the 2.0.1 step.
            if (!string.IsNullOrEmpty(version) && version.Equals(CurrentVersion))
            {
                Bluetooth_2_1_0 bluetooth = JsonConvert.DeserializeObject<Bluetooth_2_1_0>(originalObject.ToString());
                return JObject.FromObject(bluetooth);
            }
            return base.Downscale(originalObject); //Downscaling 2.0.1 object
        }

        public override JObject SanitizeDependencies(JObject originalObject)
        {
            JToken isEnabled = originalObject.SelectToken("IsEnabled");
            if (isEnabled == null || isEnabled.Type == JTokenType.Null || isEnabled.ToString().ToLower() == "false")
            {
                // Cleared under the same off test as the other Bluetooth fields, before the 2.0.1
                // and 2.0.0 rules run.
                originalObject["IsBeaconingEnabled"] = null;
            }
            return base.SanitizeDependencies(originalObject);
        }
    }
}
