/*
 * Top settings model at version 2.6.0 declares RunTimeSettings with the current RunTimeSettings
 * type and chains Downscale and SanitizeDependencies to Settings_2_5_0.
 */
using Crestron.Utilities.VersionComparison;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Crestron.Component.Models
{
    public class Settings : Settings_2_5_0
    {
        private string CurrentVersion = "2.6.0";

        public RunTimeSettings RunTimeSettings { get; set; }

        public override JObject Upscale(JObject originalObject, string settingsVersion)
        {
            // settingsVersion is ignored here; any input is projected onto the Settings shape.
            var result = JsonConvert.DeserializeObject<Settings>(originalObject.ToString());
            return JObject.FromObject(result);
        }

        public override JObject Downscale(JObject originalObject, string settingsVersion)
        {
            // A null or empty settingsVersion always falls through to the base.
            if (!string.IsNullOrEmpty(settingsVersion) && settingsVersion.Compare(CurrentVersion) >= 0)
            {
                var result = JsonConvert.DeserializeObject<Settings>(originalObject.ToString());
                return JObject.FromObject(result);
            }

            return base.Downscale(originalObject, settingsVersion);
        }

        public override void SanitizeDependencies()
        {
            // The base sanitizes the older-typed members it declares; the RunTimeSettings declared
            // here is then sanitized on its own.
            base.SanitizeDependencies();

            if (RunTimeSettings != null)
                RunTimeSettings.SanitizeDependencies();            
        }
    }
}
