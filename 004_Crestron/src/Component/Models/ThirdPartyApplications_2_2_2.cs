/*
 * Adds an Ems configuration section to the ThirdPartyApplications document and handles version
 * 2.2.2 payloads. For payloads at or above 2.2.2, Downscale round-trips them through this type and
 * swaps TwentyTwoMilesADSign for its legacy member; otherwise it defers to the 2.2.1 conversion.
 * SanitizeDependencies first blanks Ems unless Mode is EMS, then hands the object to the base
 * sanitizer.
 */
using Crestron.Utilities;
using Crestron.Utilities.VersionComparison;
using Microsoft.Azure.Documents;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace Crestron.Component.Models
{
    /// <summary>
    /// A device ThirdPartyApplications property document.  EMS
    /// </summary>
    public class ThirdPartyApplications_2_2_2 : ThirdPartyApplications_2_2_1
    {
        string CurrentVersion = "2.2.2";

        /// <summary>
        /// Ems config section.
        /// </summary>
        public Ems Ems { get; set; }

        /// <summary>
        /// downscale payload
        /// </summary>
        /// <param name="originalObject"></param>
        /// <returns></returns>
        public override JObject Downscale(JObject originalObject)
        {
            var orignalVersion = (string)originalObject.SelectToken("Version");


            if (!string.IsNullOrEmpty(orignalVersion) && CompareVersionsExtension.Compare(orignalVersion, CurrentVersion) >= 0)
            {
                var lowObject = JsonConvert.DeserializeObject<ThirdPartyApplications_2_2_2>(originalObject.ToString());
                // The null check is redundant with the equality test, which is already false for
                // null. Only this one mode is rewritten; every other mode passes through
                // unchanged.
                if (lowObject.Mode != null && lowObject.Mode == Crestron.Component.Models.Mode.TwentyTwoMilesADSign)
                {
                    lowObject.Mode = Crestron.Component.Models.Mode.TwentyTwoMilesADSignLegacy;
                }
                return JObject.FromObject(lowObject);
            }
            return base.Downscale(originalObject);
        }

        public override JObject SanitizeDependencies(JObject originalObject)
        {
            var jMode = originalObject.SelectToken("Mode");

            // Comparison is case-insensitive against the enum name, so "ems" or "EMS" keeps the
            // section. A missing Mode, a null Mode, a numeric Mode or any other name sets Ems to
            // JSON null.
            if (jMode == null || jMode.Type == JTokenType.Null || jMode.ToString().ToLower() != Crestron.Component.Models.Mode.EMS.ToString().ToLower())
            {
                originalObject["Ems"] = null;
            }

            // This class's own rule runs before the base class's rules.
            originalObject = base.SanitizeDependencies(originalObject);
            return originalObject;
        }
    }
}
