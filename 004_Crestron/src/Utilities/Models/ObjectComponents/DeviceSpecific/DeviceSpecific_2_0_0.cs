/*
 * Base DeviceSpecific, version 2.0.0, holding LED, mode, readiness and audio and video source
 * fields, and ending the version chain. Upscale returns its input unchanged, while Downscale
 * round-trips the JSON through this class, so only 2.0.0 and inherited members survive.
 */
using Crestron.Component.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Crestron.Utilities.Models.ObjectComponents.DeviceSpecific
{
    public class DeviceSpecific_2_0_0 : DevicePropertyDocument
    {
        private string CurrentVersion = "2.0.0";

        public bool? LedsEnabled { get; set; }

        public string DeviceMode { get; set; }

        public bool? DeviceReady { get; set; }

        public string AudioMode { get; set; }

        public string AudioSource { get; set; }

        public string VideoSource { get; set; }

        public string ActiveAudioSource { get; set; }

        public string ActiveVideoSource { get; set; }

        public virtual JObject Upscale(JObject originalObject)
        {
            return originalObject;
        }

        public virtual JObject Downscale(JObject originalObject)
        {
            // For example, an object carrying StreamingDeviceUUID comes back without it, as a new
            // JObject.
            var result = JsonConvert.DeserializeObject<DeviceSpecific_2_0_0>(originalObject.ToString());

            return JObject.Parse(JsonConvert.SerializeObject(result));
        }
    }
}
