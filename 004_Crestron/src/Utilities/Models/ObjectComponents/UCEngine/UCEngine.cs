/*
 * The top level of the UCEngine schema chain, adding AdminDesktopActive over UCEngine_2_2_0.
 * Upscale and Downscale read the JSON's Version string and either handle the document at this
 * level or pass it down through base calls. An upward result is rebuilt by round-tripping through
 * UCEngine, so every member of this level appears in the output. Neither method rewrites Version
 * itself.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Crestron.Utilities.VersionComparison;

namespace Crestron.Utilities.Models.ObjectComponents.UCEngine
{

    public class UCEngine : UCEngine_2_2_0
    {
        /// <summary>
        /// This property is private, not an override, so each level of the chain compares against
        /// its own constant.
        /// </summary>
        private string CurrentVersion { get; } = "2.2.1";

        #region Firmware
        public bool? AdminDesktopActive { get; set; }
        #endregion

        #region Schema Version Upgrade & Downgrade
        public override JObject Upscale(JObject originalObject)
        {
            var currentObject = (string)originalObject.SelectToken(nameof(Version));
            // Versions at or above "2.2.1" return unchanged. Null, empty or lower
            // ones go through every base level.
            if (!string.IsNullOrEmpty(currentObject) && currentObject.Compare(this.CurrentVersion) >= 0){ return originalObject;}

            // The lower levels run first, then the result round-trips through UCEngine. For
            // example, a "2.2.0" document comes back from UCEngine_2_2_0 unchanged and gains
            // AdminDesktopActive set to null here.
            var updatedObject = JsonConvert.DeserializeObject<UCEngine>(base.Upscale(originalObject)
                .ToString());
            return JObject.Parse(JsonConvert.SerializeObject(updatedObject));
        }

        public override JObject Downscale(JObject originalObject)
        {
            var currentObject = (string)originalObject.SelectToken(nameof(Version));
            // At "2.2.1" or above, the document keeps the full UCEngine shape. The round trip
            // drops any key that UCEngine does not declare.
            if (!string.IsNullOrEmpty(currentObject) && currentObject.Compare(this.CurrentVersion) >= 0)
            {
                var updatedObject = JsonConvert.DeserializeObject<UCEngine>(originalObject.ToString());
                return JObject.FromObject(updatedObject);
            }

            // Lower versions are trimmed by the base levels, so a "2.2.0" document loses
            // AdminDesktopActive.
            return base.Downscale(originalObject);
        }
        #endregion
    }
}
