/*
 * Camera settings with an enable flag. Upscale only reshapes input to Camera's properties, with no
 * version check. Downscale returns the input for Version 2.0.1 or newer and null for a missing,
 * empty or older Version, so callers must handle a null result.
 */
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Crestron.Utilities.VersionComparison;

namespace Crestron.Component.Models
{
    public class Camera : DevicePropertyDocument
    {
        public bool? IsEnabled { get; set; }

        public virtual JObject Upscale(JObject originalObject)
        {
            Camera camera = JsonConvert.DeserializeObject<Camera>(originalObject.ToString());
            return JObject.FromObject(camera);
        }

        public virtual JObject Downscale(JObject originalObject)
        {
            string version = (string)originalObject.SelectToken("Version");
            if (!string.IsNullOrEmpty(version) && version.Compare(CurrentVersion) >= 0)
                return originalObject;
            else
            {
                originalObject = null;
                return originalObject;
            }
        }
        /// <summary>
        /// Initialised at construction despite its position, so Downscale always compares against
        /// "2.0.1".
        /// </summary>
        private string CurrentVersion { get; set; } = "2.0.1";

    }
}
