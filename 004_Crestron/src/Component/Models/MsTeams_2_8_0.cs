using Crestron.Utilities;
using Crestron.Utilities.VersionComparison;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Crestron.Component.Models
{
    /// <summary>
    /// A device MsTeams property document.
    /// </summary>
    [DatabaseDocument]
    public class MsTeams_2_8_0 : MsTeams_2_6_0
    {
        /// <summary>
        /// Private per-class field; fields do not override, so each class's methods compare against
        /// their own class's version string.
        /// </summary>
        string CurrentVersion = "2.8.0";

        /// <summary>
        /// Handset status, reported by the device.
        /// </summary>
        [DeviceReadonly]
        public string HandsetStatus { get; set; }

        /// <summary>
        /// downscale payload
        /// </summary>
        /// <param name="originalObject"></param>
        /// <returns></returns>
        public override JObject Downscale(JObject originalObject)
        {
            var originalVersion = (string)originalObject.SelectToken("Version");

            // A null or empty Version falls through to the base downscale.
            if (!string.IsNullOrEmpty(originalVersion) && CompareVersionsExtension.Compare(originalVersion, CurrentVersion) >= 0)
            {
                // Documents at 2.8.0 or newer are round-tripped through MsTeams_2_8_0, so only members
                // that type declares come back.
                var typedObject = JsonConvert.DeserializeObject<MsTeams_2_8_0>(originalObject.ToString());
                return JObject.FromObject(typedObject);
            }
            return base.Downscale(originalObject);
        }

        public override JObject SanitizeDependencies(JObject originalObject)
        {
            return base.SanitizeDependencies(originalObject);
        }
    }
}
