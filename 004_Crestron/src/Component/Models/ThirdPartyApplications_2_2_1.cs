using System;
using Crestron.Utilities.VersionComparison;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Crestron.Component.Models
{
    /// <summary>
	/// Represents version 2.2.1 of the ThirdPartyApplications class.
	/// </summary>
    public class ThirdPartyApplications_2_2_1 : ThirdPartyApplications_2_2_0
    {
        /// <summary>
        /// Private, so this level always compares against 2.2.1, whatever the base declares.
        /// </summary>
        private string CurrentVersion = "2.2.1";

        /// <summary>
        /// SkypeRoom settings
        /// </summary>
        public SkypeRoom SkypeRoom { get; set; }

        /// <summary>
        /// Change new features to be compatible with old personalities
        /// </summary>
        /// <param name="originalObject"></param>
        /// <returns></returns>
        public override JObject Downscale(JObject originalObject)
        {
            // A missing or empty Version falls through to the 2.2.0 conversion.
            string version = (string)originalObject.SelectToken("Version");
            // Rebuilt through the 2.2.1 type so SkypeRoom is kept. The base is not called on this
            // path, so the sign-mode rewrite is repeated here.
            if (!string.IsNullOrEmpty(version) && version.Compare(CurrentVersion) >= 0)
            {
                /// convert to object
                ThirdPartyApplications_2_2_1 convertedObject = JsonConvert.DeserializeObject<ThirdPartyApplications_2_2_1>(originalObject.ToString());
                ///change TwentyTwoMilesADSign to TwentyTwoMilesADSignLegacy so it will be handled by old personalities
                if (convertedObject.Mode?.Equals(Crestron.Component.Models.Mode.TwentyTwoMilesADSign)==true)
                {
                    convertedObject.Mode = Crestron.Component.Models.Mode.TwentyTwoMilesADSignLegacy;
                }
                /// convert back to JObject
                return JObject.FromObject(convertedObject);
            }
            // Payloads older than 2.2.1 lose SkypeRoom because the base type does not declare it.
            return base.Downscale(originalObject);
        }

        /// <summary>
        /// Sanitize SkypeRoom since no special configuration is required for SkypeRoom
        /// </summary>
        /// <param name="originalObject"></param>
        /// <returns></returns>
        public override JObject SanitizeDependencies(JObject originalObject)
        {
            // SkypeRoom is kept only when Mode names SkypeRoom, ignoring case. The base call then
            // clears Settings unless Mode is ZoomRoom, so at most one of the two blocks survives.
            JToken mode = originalObject.SelectToken(nameof(Mode));
            /// Mode not set or not on skype room app
            if (mode == null || mode.Type == JTokenType.Null || mode.ToString().ToLower() != Crestron.Component.Models.Mode.SkypeRoom.ToString().ToLower())
            {
                originalObject[nameof(SkypeRoom)] = null;
            }
            /// sanitize base properties
            originalObject = base.SanitizeDependencies(originalObject);
            
            return originalObject;
        }
    }
}
