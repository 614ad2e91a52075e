/*
 * Runtime settings version 2.7.0 adds IsCustomBackgroundEnabled and a Background-typed
 * Backgrounds. Upscale lifts older documents through the base chain and then resets Backgrounds.
 * Downscale picks the shape from its runtimeVersion argument. SanitizeDependencies runs the base
 * rules before clearing background fields.
 */
using Crestron.Component.Models;
using Crestron.Utilities.VersionComparison;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Crestron.Component.Models
{
    public class RunTimeSettings_2_7_0 : RunTimeSettings_2_6_0
    {
        private string CurrentVersion = "2.7.0";

        //2.7.0
        public bool? IsCustomBackgroundEnabled { get; set; }
        public Background Backgrounds { get; set; }

        public override JObject Upscale(JObject originalObject, string settingsVersion)
        {
            var versionToken = (string) originalObject.SelectToken("Version");

            // If the document's own Version is already 2.7.0 or newer, the same JObject is
            // returned unchanged.
            if (versionToken != null && versionToken.Compare(CurrentVersion) >= 0)
            {
                return originalObject;
            }
            // The document's Version, not settingsVersion, is passed down. The base result is read
            // as RunTimeSettings_2_4_0 so its Backgrounds can be inspected.
            var upscaleFromted = JsonConvert.DeserializeObject<RunTimeSettings_2_4_0>(base.Upscale(originalObject, versionToken).ToString());
            var runtimeObject = JObject.Parse(JsonConvert.SerializeObject(upscaleFromted));

            var newBackground = new Background();

            // Old background values are not carried over: a present Backgrounds becomes a default
            // Background, and an absent one stays null.
            if (upscaleFromted.Backgrounds != null)
            {
                runtimeObject["Backgrounds"] = JObject.Parse(JsonConvert.SerializeObject(newBackground));
            }
            else
            {
                runtimeObject["Backgrounds"] = null;
            }

            var result = JsonConvert.DeserializeObject<RunTimeSettings_2_7_0>(runtimeObject.ToString());

            return JObject.Parse(JsonConvert.SerializeObject(result));
        }

        public override JObject Downscale(JObject originalObject, string runtimeVersion)
        {
            // Here the caller's runtimeVersion decides, not the document's Version field.
            if (!string.IsNullOrEmpty(runtimeVersion) && runtimeVersion.Compare(CurrentVersion) >= 0)
            {
                var runTimeSettings = JsonConvert.DeserializeObject<RunTimeSettings>(originalObject.ToString());
                return JObject.FromObject(runTimeSettings);
            }

            return base.Downscale(originalObject, runtimeVersion);
        }

        public override void SanitizeDependencies()
        {
            base.SanitizeDependencies();

            if (TouchScreenBackgrounds != null)
                TouchScreenBackgrounds.SanitizeDependencies();


            if (Backgrounds != null)
            {
                Backgrounds.SanitizeDependencies();
            }
        }
    }
}
