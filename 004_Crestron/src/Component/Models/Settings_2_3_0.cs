/*
 * Adds the 2.3.0 settings (General_2_3_0, runtime settings and audio devices) on top of
 * Settings_2_0_0. The version to test arrives as the settingsVersion argument, not from the JSON.
 * Downscale keeps input at 2.3.0 or above as this type and hands older input to the base.
 * SanitizeDependencies runs the base pass first, then the pass of each section that is set.
 */
using Crestron.Utilities.VersionComparison;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Crestron.Component.Models
{
    public class Settings_2_3_0 : Settings_2_0_0
    {
        public General_2_3_0 General { get; set; }

        public RunTimeSettings RunTimeSettings { get; set; }

        public AudioDevices AudioDevices { get; set; }

        private const string CurrentVersion = "2.3.0";

        public override JObject Upscale(JObject originalObject, string settingsVersion)
        {
            // settingsVersion is ignored here; the input is always rebuilt as this type.
            var subpanelConfig = JsonConvert.DeserializeObject<Settings_2_3_0>(originalObject.ToString());
            return JObject.FromObject(subpanelConfig);
        }

        public override JObject Downscale(JObject originalObject, string settingsVersion)
        {
            // A null or empty settingsVersion always goes to the base step.
            if (!string.IsNullOrEmpty(settingsVersion) && settingsVersion.Compare(CurrentVersion) >= 0)
            {
                var subpanelConfig = JsonConvert.DeserializeObject<Settings_2_3_0>(originalObject.ToString());
                return JObject.FromObject(subpanelConfig);
            }
            else
            {
                return base.Downscale(originalObject, settingsVersion);
            }
        }

        public override void SanitizeDependencies()
        {
            base.SanitizeDependencies();

            if (General != null)
                General.SanitizeDependencies();

            if (RunTimeSettings != null)
                RunTimeSettings.SanitizeDependencies();

            if (AudioDevices != null)
                AudioDevices.SanitizeDependencies();
        }
    }
}
