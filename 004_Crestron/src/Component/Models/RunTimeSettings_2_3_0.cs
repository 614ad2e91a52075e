using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Crestron.Utilities.VersionComparison;

namespace Crestron.Component.Models
{
    public class RunTimeSettings_2_3_0 : RunTimeSettings_2_2_0
    {
        private string CurrentVersion = "2.3.0";

        /// <summary>
        /// Indicator if to show overlay.
        /// </summary>
        public bool? ShowOverlay { get; set; }

        /// <summary>
        /// Indication if to show connection details in split or tabular view.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public ConnectionDetailsLayout? ConnectionDetailsLayout { get; set; }

        /// <summary>
        /// Indication if to show calendar clock overlay.
        /// </summary>
        public bool? ShowCalendarClockOverlay { get; set; }

        /// <summary>
        /// Indication if to show broadcast message.
        /// </summary>
        public bool? ShowBroadcastMessage { get; set; }

        /// <summary>
        /// Indicator is to enable HDMI input.
        /// </summary>
        public bool? IsHdmiInputEnabled { get; set; }

        public TouchScreenBackgrounds TouchScreenBackgrounds { get; set; }
        public string UiVersionTheme { get; set; }

        /// <summary>
        /// Nothing is version-checked here. Every input is upscaled by the base chain and then
        /// reshaped to this type, so undeclared properties drop out and declared ones appear, null
        /// if absent.
        /// </summary>
        public override JObject Upscale(JObject originalObject, string settingsVersion)
        {
            var currentSettingsObject = JsonConvert.DeserializeObject<RunTimeSettings_2_3_0>(base.Upscale(originalObject, settingsVersion).ToString());
            return JObject.FromObject(currentSettingsObject);
        }

        public override JObject Downscale(JObject originalObject, string runtimeVersion)
        {
            // Versions at or above "2.3.0" keep this shape. Others go down the base chain.
            if (!string.IsNullOrEmpty(runtimeVersion) && runtimeVersion.Compare(CurrentVersion) >= 0)
            {
                var currentSettingsObject = JsonConvert.DeserializeObject<RunTimeSettings_2_3_0>(originalObject.ToString());
                return JObject.FromObject(currentSettingsObject);
            }
            else
            {
                return base.Downscale(originalObject, runtimeVersion);
            }
        }

        public override void SanitizeDependencies()
        {
            // Base rules run before the backgrounds are sanitized.
            base.SanitizeDependencies();

            // Skipped when no backgrounds are set.
            if (TouchScreenBackgrounds != null)
                TouchScreenBackgrounds.SanitizeDependencies();
        }
    }
}
