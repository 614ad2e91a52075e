/*
 * Newest MsTeams document, tagged 2.9.0, adding PhoneLockWaitTimeMinutes on top of MsTeams_2_8_0.
 * Downscale keeps this shape when Version is 2.9.0 or later and otherwise hands off to the base,
 * while sanitizing is inherited unchanged.
 */
using Crestron.Utilities;
using Crestron.Utilities.VersionComparison;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Crestron.Component.Models
{
    [DatabaseDocument]
    public class MsTeams : MsTeams_2_8_0
    {
        private string CurrentVersion = "2.9.0";

        /// <summary>
        /// MsTeams_2_5_0.SanitizeDependencies sets this to null whenever neither PIN-on-wake nor
        /// phone lock is switched on.
        /// </summary>
        public float? PhoneLockWaitTimeMinutes { get; set; }

        public override JObject Downscale(JObject originalObject)
        {
            var version = (string)originalObject.SelectToken("Version");
            if (!string.IsNullOrEmpty(version)
                && version.Compare(CurrentVersion) >= 0)
            {
                var newObj = JsonConvert.DeserializeObject<MsTeams>(originalObject.ToString());

                return JObject.FromObject(newObj);
            }

            return base.Downscale(originalObject);
        }

        public override JObject SanitizeDependencies(JObject originalObject)
        {
            return base.SanitizeDependencies(originalObject);
        }
    }
}
