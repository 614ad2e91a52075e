/*
 * Root of the Bluetooth version chain. Upscale returns the object as is, ending the upgrade
 * recursion. Downscale reshapes any input to the 2.0.0 properties whatever its Version.
 * SanitizeDependencies clears FriendlyName and EnableButtons when IsEnabled is missing, null or
 * false.
 */
using Crestron.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace Crestron.Component.Models
{
    public class Bluetooth_2_0_0 : DevicePropertyDocument
    {
        public bool? IsEnabled { get; set; }

        [CaseSensitive]
        public string FriendlyName { get; set; }

        public bool? EnableButtons { get; set; }

        public virtual JObject Upscale(JObject originalObject)
        {
            // Nothing older exists, so each subclass Upscale bottoms out here.
            return originalObject;
        }

        public virtual JObject Downscale(JObject originalObject)
        {
            // Last stop of the downscale chain; it runs for any Version the subclasses did not
            // match.
            Bluetooth_2_0_0 bluetooth = JsonConvert.DeserializeObject<Bluetooth_2_0_0>(originalObject.ToString());
            return JObject.Parse(JsonConvert.SerializeObject(bluetooth));
        }

        public virtual JObject SanitizeDependencies(JObject originalObject)
        {
            JToken isEnabled = originalObject.SelectToken("IsEnabled");
            if (isEnabled == null || isEnabled.Type == JTokenType.Null || isEnabled.ToString().ToLower() == "false")
            {
                originalObject["FriendlyName"] = null;
                originalObject["EnableButtons"] = null;
            }

            return originalObject;
        }
    }
}
