/*
 * The top level of the UcPresentationBox schema chain, adding DeviceHardware over
 * UcPresentationBox_2_0_1 and marked [DatabaseDocument]. Both methods compare the JSON's Version
 * string with this level's constant and defer to the base chain when it is below. An upgraded
 * result is round-tripped through UcPresentationBox, so it carries every member of the full type.
 */
using Crestron.Component.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Crestron.Utilities.VersionComparison;


namespace Crestron.Utilities.Models.ObjectComponents.UcPresentationBox
{
    [DatabaseDocument]
    public class UcPresentationBox : UcPresentationBox_2_0_1
    {
        /// <summary>
        /// Private, so each level compares against its own value rather than this one.
        /// </summary>
        private string CurrentVersion { get; } = "2.0.2";
        
        public string DeviceHardware { get; set; }

        public override JObject Upscale(JObject originalObject)
        {
            var currentObject = (string)originalObject.SelectToken(nameof(Version));
            // "2.0.1" is below "2.0.2" and is upgraded. A missing or empty Version is upgraded
            // too.
            if (!string.IsNullOrEmpty(currentObject) && currentObject.Compare(this.CurrentVersion) >= 0){ return originalObject;}

            // For "2.0.0", UcPresentationBox_2_0_1 already returns an object in the
            // UcPresentationBox shape, so this second round trip adds no keys.
            var updatedObject = JsonConvert.DeserializeObject<UcPresentationBox>(base.Upscale(originalObject)
                .ToString());
            return JObject.Parse(JsonConvert.SerializeObject(updatedObject));
        }

        public override JObject Downscale(JObject originalObject)
        {
            var currentObject = (string)originalObject.SelectToken(nameof(Version));
            // A document at "2.0.2" or later keeps the full shape. Any key that UcPresentationBox
            // does not declare is dropped.
            if (!string.IsNullOrEmpty(currentObject) && currentObject.Compare(this.CurrentVersion) >= 0)
            {
                var updatedObject = JsonConvert.DeserializeObject<UcPresentationBox>(originalObject.ToString());
                return JObject.FromObject(updatedObject);
            }

            // Older versions are trimmed by UcPresentationBox_2_0_1 or UcPresentationBox_2_0_0.
            return base.Downscale(originalObject);
        }
    }
}
