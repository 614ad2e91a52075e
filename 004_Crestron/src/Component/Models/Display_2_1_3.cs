/*
 * Display settings document at schema version 2.1.3, extending the 2.0.0 model with an ambient
 * light level. Upscale and Downscale compare the document's "Version" against this level and
 * either keep the document or hand it to Display_2_0_0. Each step that stops at a level
 * re-serializes through that level's class, so only properties known to that class survive.
 * SanitizeDependencies reuses the 2.0.0 rules unchanged.
 */
using Crestron.Component.Models.Components.Display.Audio;
using Crestron.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using Crestron.Utilities.VersionComparison;

namespace Crestron.Component.Models
{
    /// <summary>
    /// Represents the document type for all display device Display data.
    /// </summary>
    public class Display_2_1_3 : Display_2_0_0
    {
        /// <summary>
        /// Private, so the inherited Upscale and Downscale keep reading their own "2.0.0" value
        /// rather than this one.
        /// </summary>
        private string CurrentVersion = "2.1.3";

        /// <summary>
        /// Gets the Ambient Light sensor threshold level.
        /// </summary>
        public int? AmbientLightLevel { get; set; }

        public override JObject Upscale(JObject originalObject)
        {
            string version = (string)originalObject.SelectToken("Version");
            if (!string.IsNullOrEmpty(version) && version.Compare(CurrentVersion) >= 0)
                return originalObject;
            // A document below 2.1.3 first passes through Display_2_0_0.Upscale, which has no
            // version check; AmbientLightLevel then comes out null.
            var display21 = JsonConvert.DeserializeObject<Display_2_1_3>(base.Upscale(originalObject).ToString());
            return JObject.Parse(JsonConvert.SerializeObject(display21));
        }

        public override JObject Downscale(JObject originalObject)
        {
            string version = (string)originalObject.SelectToken("Version");
            // For example, "2.1.3" or anything Compare ranks higher takes this branch.
            if (!string.IsNullOrEmpty(version) && version.Compare(CurrentVersion) >= 0)
            {
                var Display = JsonConvert.DeserializeObject<Display_2_1_3>(originalObject.ToString());
                return JObject.Parse(JsonConvert.SerializeObject(Display));
            }
            // Below 2.1.3, Display_2_0_0 returns the document untouched if it is at least "2.0.0",
            // and returns null otherwise, for example for "1.9.0" or a missing Version.
            var display2_0 = base.Downscale(originalObject);
            return display2_0;
        }

        /// <summary>
        /// AmbientLightLevel has no dependency rule, so only the HardKeyBacklight, Lcd and Audio
        /// rules apply.
        /// </summary>
        public override JObject SanitizeDependencies(JObject originalObject)
        {
            originalObject = base.SanitizeDependencies(originalObject);
            return originalObject;
        }
    }
}
