/*
 * Miracast settings nested inside AirMedia 2.0.4 and later. SanitizeDependencies edits the given
 * JSON object in place and returns it, clearing options that only matter when Miracast is on; the
 * dongle status and operating region are left as they are.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System;

namespace Crestron.Component.Models
{
    public class Miracast
    {
        public bool? IsEnabled { get; set; }

        public string DefaultWindowsExperience { get; set; }
        public string WifiDongleStatus { get; set; }

        public bool? IsWifiDirectModeEnabled { get; set; }

        public string WirelessOperatingRegion { get; set; }

        public bool? IsMsMiceModeEnabled { get; set; }

        public virtual JObject SanitizeDependencies(JObject originalObject)
        {
            JToken isEnabled = originalObject.SelectToken("IsEnabled");
            // A missing, null or false IsEnabled clears the Wi-Fi Direct, default Windows
            // experience and MICE fields; any other value keeps them.
            if (isEnabled == null || isEnabled.Type == JTokenType.Null || isEnabled.ToString().ToLower() == "false")
            {
                originalObject["IsWifiDirectModeEnabled"] = null;
                originalObject["DefaultWindowsExperience"] = null;
                originalObject["IsMsMiceModeEnabled"] = null;
            }

            return originalObject;
        }
    }
}
