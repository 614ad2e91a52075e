using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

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
            // result. The check is a plain string comparison against "2.0.0".
            if (!string.IsNullOrEmpty(version) && string.Compare(version, CurrentVersion) >= 0)
                return originalObject;
            else
            {
                originalObject = null;
                return originalObject;
            }
        }
    }
}
