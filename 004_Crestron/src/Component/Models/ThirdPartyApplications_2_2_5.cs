/*
 * Adds a SharingCloud section to the ThirdPartyApplications document and handles version 2.2.5
 * payloads. For payloads at or above 2.2.5, Downscale round-trips them through this type and maps
 * TwentyTwoMilesADSign to its legacy member; older payloads go to the 2.2.2 conversion.
 * SanitizeDependencies clears SharingCloud unless Mode names it, then lets the 2.2.2 sanitizer
 * apply its Ems rule.
 */
using Crestron.Utilities.VersionComparison;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Crestron.Component.Models
{
    /// <summary>
    /// A device ThirdPartyApplications property document. Sharing cloud
    /// </summary>
    public class ThirdPartyApplications_2_2_5 : ThirdPartyApplications_2_2_2
    {
        string CurrentVersion = "2.2.5";

        /// <summary>
        /// Sharing cloud config section.
        /// </summary>
        public SharingCloud SharingCloud { get; set; }

        /// <summary>
        /// downscale payload
        /// </summary>
        /// <param name="originalObject"></param>
        /// <returns></returns>
        public override JObject Downscale(JObject originalObject)
        {
            var originalVersion = (string)originalObject.SelectToken("Version");

            if (!string.IsNullOrEmpty(originalVersion) && CompareVersionsExtension.Compare(originalVersion, CurrentVersion) >= 0)
            {
                var typedObject = JsonConvert.DeserializeObject<ThirdPartyApplications_2_2_5>(originalObject.ToString());
                // A null Mode simply fails this equality test, so no separate null check is
                // needed.
                if (typedObject.Mode == Crestron.Component.Models.Mode.TwentyTwoMilesADSign)
                {
                    typedObject.Mode = Crestron.Component.Models.Mode.TwentyTwoMilesADSignLegacy;
                }
                return JObject.FromObject(typedObject);
            }
            return base.Downscale(originalObject);
        }

        public override JObject SanitizeDependencies(JObject originalObject)
        {
            var jMode = originalObject.SelectToken("Mode");

            // Example: Mode "SharingCloud" keeps this section, and the base then clears Ems. Mode
            // "EMS" clears this section, and the base keeps Ems. Any other mode clears both, so at
            // most one section survives.
            if (jMode == null || jMode.Type == JTokenType.Null || jMode.ToString().ToLower() != Crestron.Component.Models.Mode.SharingCloud.ToString().ToLower())
            {
                originalObject["SharingCloud"] = null;
            }

            return base.SanitizeDependencies(originalObject);
        }
    }
}
