/*
 * Adds the Occupancy section to the 2.8.0 configuration and, when downscaling, picks the 2.9.0 or
 * 2.8.0 shape by the document's Version. Sanitizing defers entirely to Config_2_8_0, which leaves
 * Occupancy as it is.
 */
using Newtonsoft.Json.Linq;
using Crestron.Utilities.VersionComparison;

namespace Crestron.Component.Models
{
    public class Config_2_9_0 : Config_2_8_0
    {
        public Occupancy Occupancy { get; set; }

        /// <summary>
        /// Private to this class, so Config_2_8_0's methods never see this value.
        /// </summary>
        private string CurrentVersion = "2.9.0";

        public override JObject Downscale(JObject originalObject)
        {
            // Compared part by part as numbers. "2.9.0" and "2.9.1" go through Config_2_9_0.
            // "2.8.0" or a missing Version falls back to the 2.8.0 shape.
            var version = (string)originalObject.SelectToken("Version");
            if (!string.IsNullOrEmpty(version) && version.Compare(CurrentVersion) >= 0)
            {
                var newObj = Newtonsoft.Json.JsonConvert.DeserializeObject<Config_2_9_0>(originalObject.ToString());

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
