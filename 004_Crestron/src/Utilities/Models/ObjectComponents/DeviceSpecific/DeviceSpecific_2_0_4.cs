/*
 * DeviceSpecific 2.0.4 adds StreamingDeviceUUID. Both conversions return the input as it is only
 * when Version is exactly the string 2.0.4; any other value, whether missing, older or newer, goes
 * to the 2.0.3 step.
 */
using Crestron.Component.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Crestron.Utilities.Models.ObjectComponents.DeviceSpecific
{
    public class DeviceSpecific_2_0_4 : DeviceSpecific_2_0_3
    {
        private string CurrentVersion = "2.0.4";

        public string StreamingDeviceUUID { get; set; }

        public override JObject Upscale(JObject originalObject)
        {
            if (originalObject.SelectToken("Version")?.ToString() == CurrentVersion)
            {
                return originalObject;
            }
            else
            {
                // The base result is reshaped into 2.0.4, so an older document gains
                // StreamingDeviceUUID as null.
                var result = JsonConvert.DeserializeObject<DeviceSpecific_2_0_4>(base.Upscale(originalObject).ToString());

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
