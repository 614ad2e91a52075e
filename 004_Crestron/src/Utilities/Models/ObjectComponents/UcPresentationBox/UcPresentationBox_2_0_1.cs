/*
 * The middle level of the UcPresentationBox chain, adding SerialNumber. Each method compares
 * Version with this level's private constant using Compare. It returns early at or above that
 * constant and otherwise defers to UcPresentationBox_2_0_0.
 */
using Crestron.Component.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Crestron.Utilities.VersionComparison;

namespace Crestron.Utilities.Models.ObjectComponents.UcPresentationBox
{
    [DatabaseDocument]
    public class UcPresentationBox_2_0_1 : UcPresentationBox_2_0_0
    {
        private string CurrentVersion { get; } = "2.0.1";

        #region Device Operational Properties
        public string SerialNumber { get; set; }
        #endregion

        #region Schema Version Upgrade & Downgrade
        public override JObject Upscale(JObject originalObject)
        {
            var currentObject = (string)originalObject.SelectToken(nameof(Version));
            // A null or empty Version never returns early and goes down to the base.
            if (!string.IsNullOrEmpty(currentObject) && currentObject.Compare(this.CurrentVersion) >= 0){ return originalObject;}

            // The round trip deserializes into UcPresentationBox rather than into this type. An
            // upgraded "2.0.0" document therefore gains both SerialNumber and DeviceHardware as
            // null keys at this step.
            var updatedObject = JsonConvert.DeserializeObject<UcPresentationBox>(base.Upscale(originalObject)
                .ToString());
            return JObject.Parse(JsonConvert.SerializeObject(updatedObject));
        }

        public override JObject Downscale(JObject originalObject)
        {
            var currentObject = (string)originalObject.SelectToken(nameof(Version));
            // When called from UcPresentationBox, only versions below "2.0.2" arrive here. A
            // "2.0.1" document is rebuilt without DeviceHardware.
            if (!string.IsNullOrEmpty(currentObject) && currentObject.Compare(this.CurrentVersion) >= 0)
            {
                var updatedObject = JsonConvert.DeserializeObject<UcPresentationBox_2_0_1>(originalObject.ToString());
                return JObject.FromObject(updatedObject);
            }

            // Null, empty or lower versions end in the UcPresentationBox_2_0_0 shape.
            return base.Downscale(originalObject);
        }
        #endregion
    }
}
