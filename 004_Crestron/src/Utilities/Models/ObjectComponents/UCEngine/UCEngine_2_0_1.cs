/*
 * The second level of the UCEngine chain, adding RebootFrequency. Unlike UCEngine_2_2_0 and
 * UCEngine, both methods here match Version by exact string equality rather than by Compare.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace Crestron.Utilities.Models.ObjectComponents.UCEngine
{
    public class UCEngine_2_0_1 : UCEngine_2_0_0
    {
        /// <summary>
        /// Private, so the base and derived levels do not see this value.
        /// </summary>
        private string CurrentVersion { get; } = "2.0.1";

        #region System
        public int? RebootFrequency { get; set; }
        #endregion

        #region Schema Version Upgrade & Downgrade
        public override JObject Upscale(JObject originalObject)
        {
            var currentObject = (string)originalObject.SelectToken(nameof(Version));
            // Only the exact string "2.0.1" returns unchanged. Null, "" or "2.0.0" go on to the
            // base.
            if (currentObject != null && currentObject.Equals(this.CurrentVersion)) { return originalObject; }

            // The base returns its input as it is. This round trip through UCEngine_2_0_1 is what
            // adds a null RebootFrequency key and drops any member this type lacks.
            var updatedObject = JsonConvert.DeserializeObject<UCEngine_2_0_1>(base.Upscale(originalObject)
                .ToString());
            return JObject.Parse(JsonConvert.SerializeObject(updatedObject));
        }

        public override JObject Downscale(JObject originalObject)
        {
            var currentObject = (string)originalObject.SelectToken(nameof(Version));
            // This check uses IsNullOrEmpty, while Upscale checks only for null. An empty Version
            // fails Equals either way.
            if (!string.IsNullOrEmpty(currentObject) && currentObject.Equals(this.CurrentVersion))
            {
                var updatedObject = JsonConvert.DeserializeObject<UCEngine_2_0_1>(originalObject.ToString());
                return JObject.FromObject(updatedObject);
            }

            // Any other version, such as "2.0.0" or a missing one, ends in the UCEngine_2_0_0
            // shape.
            return base.Downscale(originalObject);
        }
        #endregion
    }
}
