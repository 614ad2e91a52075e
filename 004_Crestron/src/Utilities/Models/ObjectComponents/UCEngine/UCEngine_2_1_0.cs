/*
 * The third level of the UCEngine chain, adding one bool? sync flag. Like UCEngine_2_0_1, it
 * matches Version by exact string equality, so near versions do not stop at this level.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Crestron.Utilities.Models.ObjectComponents.UCEngine
{
    public class UCEngine_2_1_0 : UCEngine_2_0_1
    {
        private string CurrentVersion { get; } = "2.1.0";

        #region System
        public bool? IsLogitechSyncEnabled { get; set; }
        #endregion

        #region Schema Version Upgrade & Downgrade
        public override JObject Upscale(JObject originalObject)
        {
            var currentObject = (string)originalObject.SelectToken(nameof(Version));
            // Only "2.1.0" stops here. A "2.0.1" document is passed to UCEngine_2_0_1, which
            // returns it unchanged, and then gains this level's key in the round trip below.
            if (currentObject != null && currentObject.Equals(this.CurrentVersion)) { return originalObject; }

            // The round trip is typed as UCEngine_2_1_0, so the output holds this level's members
            // and those it inherits.
            var updatedObject = JsonConvert.DeserializeObject<UCEngine_2_1_0>(base.Upscale(originalObject)
                .ToString());
            return JObject.Parse(JsonConvert.SerializeObject(updatedObject));
        }

        public override JObject Downscale(JObject originalObject)
        {
            var currentObject = (string)originalObject.SelectToken(nameof(Version));
            // Because matching is exact, a Version such as "2.1.5" does not stop here. It
            // continues down until it takes the UCEngine_2_0_0 shape.
            if (!string.IsNullOrEmpty(currentObject) && currentObject.Equals(this.CurrentVersion))
            {
                var updatedObject = JsonConvert.DeserializeObject<UCEngine_2_1_0>(originalObject.ToString());
                return JObject.FromObject(updatedObject);
            }

            return base.Downscale(originalObject);
        }
        #endregion
    }
}
