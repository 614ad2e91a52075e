/*
 * DeviceSpecific 2.1.0 adds front panel lockout, the Nax audio source fields and automatic input
 * routing. Like 2.0.4, it returns the input as it is only on an exact Version match, here 2.1.0,
 * unlike the ordered comparison in DeviceSpecific; any other document goes to 2.0.4.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Crestron.Utilities.Models.ObjectComponents.DeviceSpecific
{
    public class DeviceSpecific_2_1_0 : DeviceSpecific_2_0_4
    {
        public bool? IsFrontPanelLockoutEnabled { get; set; }

        public string NaxAudioSource { get; set; }
        public string NaxAudioSourceOptionsName { get; set; }
        public string NaxAudioSourceOptionsVersion { get; set; }

        public string NaxActiveAudioSource { get; set; }
        

        public bool? AutoInputRoutingEnabled { get; set; }

        private string CurrentVersion = "2.1.0";

        public override JObject Upscale(JObject originalObject)
        {
            // A missing Version makes the null-conditional yield null, which never matches, so the
            // call falls through to the base.
            if (originalObject.SelectToken("Version")?.ToString() == CurrentVersion)
            {
                return originalObject;
            }
            else
            {
                // For example, Version 2.0.4 comes back unchanged from the base, then is reshaped
                // here, gaining the Nax and lockout fields as nulls.
                var result = JsonConvert.DeserializeObject<DeviceSpecific_2_1_0>(base.Upscale(originalObject).ToString());

                return JObject.Parse(JsonConvert.SerializeObject(result));
            }
        }

        public override JObject Downscale(JObject originalObject)
        {
            if (originalObject.SelectToken("Version")?.ToString() == CurrentVersion)
            {
                return originalObject;
            }
            else
            {
                var result = base.Downscale(originalObject);

                return result;
            }
        }
    }
}
