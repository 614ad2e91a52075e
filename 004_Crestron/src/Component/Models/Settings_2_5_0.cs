/*
 * Adds the 2.5.0 General section on top of Settings_2_3_0 and follows the same pattern. Upscale
 * always rebuilds the input as this type. Downscale does so when settingsVersion is 2.5.0 or above
 * and otherwise defers to the 2.3.0 step, which can defer further down the chain.
 */
using Crestron.Utilities.VersionComparison;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Crestron.Component.Models
{
    public class Settings_2_5_0 : Settings_2_3_0
    {
        /// <summary>
        /// Hides the base class's General property of type General_2_3_0 with a property of the
        /// same name.
        /// </summary>
        public General General { get; set; }

        private const string CurrentVersion = "2.5.0";

        public override JObject Upscale(JObject originalObject, string settingsVersion)
        {
            var subpanelConfig = JsonConvert.DeserializeObject<Settings_2_5_0>(originalObject.ToString());
            return JObject.FromObject(subpanelConfig);
        }

        public override JObject Downscale(JObject originalObject, string settingsVersion)
        {
            if (!string.IsNullOrEmpty(settingsVersion) && settingsVersion.Compare(CurrentVersion) >= 0)
            {
                var subpanelConfig = JsonConvert.DeserializeObject<Settings_2_5_0>(originalObject.ToString());
                return JObject.FromObject(subpanelConfig);
            }
            else
            {
                return base.Downscale(originalObject, settingsVersion);
            }
        }

        public override void SanitizeDependencies()
        {
            // The base pass runs first and sanitizes the base's own General along with its other
            // sections; this class then sanitizes its own General.
            base.SanitizeDependencies();

            if (General != null)
                General.SanitizeDependencies();
        }
    }
}
