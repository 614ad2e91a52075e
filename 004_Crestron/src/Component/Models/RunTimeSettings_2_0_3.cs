using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Crestron.Utilities.VersionComparison;

namespace Crestron.Component.Models
{
    public class RunTimeSettings_2_0_3 : RunTimeSettings_2_0_0
    {
        /// <summary>
        /// Compared part by part as numbers with the version passed in, not with one read from the JSON.
        /// </summary>
        private string CurrentVersion = "2.0.3";

        public bool? IsTouchScreenAutoUpdateEnabled { get; set; }

        /// <summary>
        /// Upscale the response object and version. Overrides base behavior.
        /// </summary>
        /// <param name="originalObject">Default process version's json format.</param>
        /// <returns>Default representation of the settings + Default representation</returns>
        public override JObject Upscale(JObject originalObject, string settingsVersion)
        {
            // Even a current version runs the base Upscale. The round trip through this type then
            // adds IsTouchScreenAutoUpdateEnabled, written as null if absent.
            if (!string.IsNullOrEmpty(settingsVersion) && settingsVersion.Compare(CurrentVersion) >= 0)
            {
                var currentSettingsObject = JsonConvert.DeserializeObject<RunTimeSettings_2_0_3>(base.Upscale(originalObject, settingsVersion).ToString());
                return JObject.FromObject(currentSettingsObject);
            }
            else
            {
                return base.Upscale(originalObject, settingsVersion);
            }
        }
        /// <summary>
        /// Downscales the response object + version.
        /// </summary>
        /// <param name="originalObject">Latest process version's json format.</param>
        /// <returns>Returns Null if new version is required with specific data.
        /// Else returns original response.</returns>
        public override JObject Downscale(JObject originalObject, string runtimeVersion)
        {
            // A null or empty version, or one below "2.0.3", is handed down to the base.
            if (!string.IsNullOrEmpty(runtimeVersion) && runtimeVersion.Compare(CurrentVersion) >= 0)
            {
                var currentSettingsObject = JsonConvert.DeserializeObject<RunTimeSettings_2_0_3>(originalObject.ToString());
                return JObject.FromObject(currentSettingsObject);
            }
            else
            {
                return base.Downscale(originalObject, runtimeVersion);
            }
        }
    }
}
