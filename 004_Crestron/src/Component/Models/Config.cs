/*
 * Serves as the newest step of a versioned configuration chain. Downscale rebuilds a JSON object
 * whose Version compares at or above 2.14.0 by deserializing it into this type and serializing it
 * back. Older or unversioned input goes to Config_2_9_0. SanitizeDependencies adds nothing of its
 * own and only forwards to the base.
 */
using Crestron.Utilities.VersionComparison;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Crestron.Component.Models
{
    public class Config : Config_2_9_0
    {
        public MaintenanceMode MaintenanceMode { get; set; }

        private const string CurrentVersion = "2.14.0";

        public override JObject Downscale(JObject originalObject)
        {
            var version = (string)originalObject.SelectToken("Version");
            // A missing or empty Version always falls through to the base step.
            if (!string.IsNullOrEmpty(version) && version.Compare(CurrentVersion) >= 0)
            {
                var config = JsonConvert.DeserializeObject<Config>(originalObject.ToString());                
                return JObject.FromObject(config);
            }
            else
            {
                return base.Downscale(originalObject);
            }
        }

        public override JObject SanitizeDependencies(JObject originalObject)
        {
            return base.SanitizeDependencies(originalObject);
        }
    }
}
