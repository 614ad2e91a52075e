/*
 * Newest DeviceSpecific document, version 2.2.0, which adds CourtesyNetworkPortMode. Upscale and
 * Downscale read the Version token and act only on documents older than 2.2.0, handing them to the
 * 2.1.0 chain; other documents pass through untouched.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Crestron.Utilities.VersionComparison;
using Crestron.Component.Models;

namespace Crestron.Utilities.Models.ObjectComponents.DeviceSpecific
{
    [DatabaseDocument]
    public class DeviceSpecific : DeviceSpecific_2_1_0
    {
        public string CourtesyNetworkPortMode { get; set; }

        private string CurrentVersion = "2.2.0";

        public override JObject Upscale(JObject originalObject)
        {
            var version = (string)originalObject.SelectToken("Version");

            // A missing or empty Version counts as old. Version 2.1.0 is reshaped; a Version that
            // Compare ranks at or above 2.2.0 comes back as the same instance.
            if (string.IsNullOrEmpty(version) || CompareVersionsExtension.Compare(version, this.CurrentVersion) < 0)
            {
                // The round trip through DeviceSpecific keeps only the properties this class
                // declares and adds the newer ones as null.
                var result = JsonConvert.DeserializeObject<DeviceSpecific>(base.Upscale(originalObject).ToString());

                return JObject.Parse(JsonConvert.SerializeObject(result));
            }
            else
            {
                return originalObject;
            }
        }

        public override JObject Downscale(JObject originalObject)
        {
            var version = (string)originalObject.SelectToken("Version");

            if (string.IsNullOrEmpty(version) || CompareVersionsExtension.Compare(version, this.CurrentVersion) < 0)
            {
                var result = base.Downscale(originalObject);

                return result;
            }
            else
            {
                return originalObject;
            }
        }
    }
}
