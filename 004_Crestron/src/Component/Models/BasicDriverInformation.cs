using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Crestron.Utilities.VersionComparison;

namespace Crestron.Component.Models
{
    public class BasicDriverInformation : DevicePropertyDocument
    {
        public string DriverModel { get; set; }
        public string Description { get; set; }
        public string DriverVersionDate { get; set; }
        public string LastStartedTime { get; set; }
        private readonly string CurrentVersion = "2.0.0";

        public virtual JObject Downscale(JObject originalObject)
        {
            string version = (string)originalObject.SelectToken("Version");
            // Returns null for a missing, empty or lower Version, so callers must handle a null
            // result. The check compares against "2.0.0" part by part as numbers.
            if (!string.IsNullOrEmpty(version) && version.Compare(CurrentVersion) >= 0)
                return originalObject;
            else
            {
                originalObject = null;
                return originalObject;
            }
        }
    }
}
