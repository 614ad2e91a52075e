using Crestron.Utilities.VersionComparison;
using System;
using System.ComponentModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Converters;

namespace Crestron.Component.Models
{
    /// <summary>
    /// Represents version 2.2 of the ThirdPartyApplications class.
    /// </summary>
    public class ThirdPartyApplications_2_2_0 : ThirdPartyApplications_2_1_0
    {
        /// <summary>
        /// Private, so each class in the chain compares against its own version string; a derived
        /// class cannot change the version this level checks.
        /// </summary>
        private string CurrentVersion = "2.2.0";

        /// <summary>
        /// ZoomRoom settings
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public Mode? Mode { get; set; }
        public string ModeOptionsName { get; set; }
        public string ModeOptionsVersion { get; set; }
        public ZoomRoomSettings.Settings Settings { get; set; }

        /// <summary>
        /// Change new features to be compatible with old personalities
        /// </summary>
        /// <param name="originalObject"></param>
        /// <returns></returns>
        public override JObject Downscale(JObject originalObject)
        {
            // A missing or empty Version skips this level and falls through to the base
            // conversion.
            string version = (string)originalObject.SelectToken("Version");
            // Payloads at 2.2.0 or later, by the VersionComparison extension, are rebuilt through
            // this type so that Mode, ModeOptions and Settings survive the round trip.
            if (!string.IsNullOrEmpty(version) && version.Compare(CurrentVersion) >= 0)
            {
                /// convert to object
                ThirdPartyApplications_2_2_0 convertedObject = JsonConvert.DeserializeObject<ThirdPartyApplications_2_2_0>(originalObject.ToString());
                ///change TwentyTwoMilesADSign to TwentyTwoMilesADSignLegacy so it will be handled by old personalities
                if (convertedObject.Mode?.Equals(Crestron.Component.Models.Mode.TwentyTwoMilesADSign)==true)
                {
                    // Older firmware only knows the legacy member, so the newer sign mode is
                    // rewritten before it is sent.
                    convertedObject.Mode = Crestron.Component.Models.Mode.TwentyTwoMilesADSignLegacy;
                }
                /// convert back to JObject
                return JObject.FromObject(convertedObject);
            }
            // Anything older than 2.2.0 is converted by the 2.1.0 rules instead.
            return base.Downscale(originalObject);
        }

        /// <summary>
        /// Sanitizes the dependencies of ThirdPartyApplications settings.
        /// This method checks the values of ZoomRoom and sets the settings of ZoomRoom
        /// to its default value if they are empty / invalid.
        /// </summary>
        /// <param name="originalObject">The original JSON object representing the ThirdPartyApplications settings.</param>
        /// <returns>The sanitized JSON object with the original settings and any default values assigned.</returns>
        public override JObject SanitizeDependencies(JObject originalObject)
        {
            // Settings apply only to the ZoomRoom mode; the name match ignores case, so "zoomroom"
            // and "ZoomRoom" both keep Settings.
            JToken mode = originalObject.SelectToken(nameof(Mode));
            /// Mode not set or not on zoom room app
            if (mode == null || mode.Type == JTokenType.Null || mode.ToString().ToLower() != Crestron.Component.Models.Mode.ZoomRoom.ToString().ToLower())
            {
                // Writes an explicit JSON null rather than removing the property.
                originalObject[nameof(Settings)] = null;
            }
            else
            {
                JToken settings = originalObject.SelectToken(nameof(Settings));
                // A Settings property that is missing or already null is left as it is.
                if (settings != null && settings.Type != JTokenType.Null)
                {
                    /// convert to object
                    ZoomRoomSettings.Settings zsObject = JsonConvert.DeserializeObject<ZoomRoomSettings.Settings>(settings.ToString());
                    /// sanitize
                    zsObject.SanitizeDependencies(originalObject);
                    /// convert back to JObject
                    originalObject[nameof(Settings)] = JObject.Parse(JsonConvert.SerializeObject(settings));
                }
            }
            /// sanitize base properties
            originalObject = base.SanitizeDependencies(originalObject);
            
            return originalObject;
        }
    }
}
