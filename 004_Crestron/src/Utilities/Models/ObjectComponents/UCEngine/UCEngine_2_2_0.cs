/*
 * The fourth level of the UCEngine chain, adding HardwareId and LicenseLevel. From this level up,
 * Version is tested with the Compare extension for being at or above the level's constant, instead
 * of by exact equality. Each method returns early on a match and otherwise defers to
 * UCEngine_2_1_0.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Crestron.Utilities.VersionComparison;

namespace Crestron.Utilities.Models.ObjectComponents.UCEngine
{
    public class UCEngine_2_2_0 : UCEngine_2_1_0
    {
        /// <summary>
        /// Private, so UCEngine's "2.2.1" does not replace this value in this class's checks.
        /// </summary>
        private string CurrentVersion { get; } = "2.2.0";

        #region Firmware
        public string HardwareId { get; set; }
        #endregion

        #region Device Operational Properties
        public string LicenseLevel { get; set; }
        #endregion

        #region Schema Version Upgrade & Downgrade
        public override JObject Upscale(JObject originalObject)
        {
            var currentObject = (string)originalObject.SelectToken(nameof(Version));
            // A "2.2.0" document returns unchanged. Null, empty or lower versions go to
            // UCEngine_2_1_0.
            if (!string.IsNullOrEmpty(currentObject) && currentObject.Compare(this.CurrentVersion) >= 0) { return originalObject; }

            // For example, a "2.1.0" document comes back unchanged from the base and then gains
            // HardwareId and LicenseLevel as null keys in this round trip.
            var updatedObject = JsonConvert.DeserializeObject<UCEngine_2_2_0>(base.Upscale(originalObject)
                .ToString());
            return JObject.Parse(JsonConvert.SerializeObject(updatedObject));
        }

        public override JObject Downscale(JObject originalObject)
        {
            var currentObject = (string)originalObject.SelectToken(nameof(Version));
            // When called from UCEngine.Downscale, only versions below "2.2.1" arrive here. A
            // "2.2.0" document is rebuilt as UCEngine_2_2_0, which drops AdminDesktopActive.
            if (!string.IsNullOrEmpty(currentObject) && currentObject.Compare(this.CurrentVersion) >= 0)
            {
                var updatedObject = JsonConvert.DeserializeObject<UCEngine_2_2_0>(originalObject.ToString());
                return JObject.FromObject(updatedObject);
            }

            // Below "2.2.0", the exact-match levels take over.
            return base.Downscale(originalObject);
        }
        #endregion
    }
}
