/*
 * Adds the device-readonly CallStatus to MsTeams_2_5_0 and keeps the 2.6.0 shape for documents
 * whose Version is 2.6.0 or later.
 */
using Crestron.Utilities;
using Crestron.Utilities.VersionComparison;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Crestron.Component.Models
{
    public class MsTeams_2_6_0 : MsTeams_2_5_0
    {
        private string CurrentVersion = "2.6.0";

        [DeviceReadonly]
        public string CallStatus { get; set; }

        public override JObject Downscale(JObject originalObject)
        {
            var version = (string)originalObject.SelectToken("Version");
            // An absent or empty Version, or one below 2.6.0 such as "2.5.0", drops to
            // MsTeams_2_5_0's Downscale, which has no version check.
            if (!string.IsNullOrEmpty(version)
                && version.Compare(CurrentVersion) >= 0)
            {
                var newObj = JsonConvert.DeserializeObject<MsTeams_2_6_0>(originalObject.ToString());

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
