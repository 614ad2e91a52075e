/*
 * The base of the UCEngine chain, declaring IsWindowsUpdateEnabled. Upscale returns its input
 * untouched, so the upward base calls stop here. Downscale ignores Version and round-trips the
 * document through UCEngine_2_0_0, which drops keys declared only by later levels, such as
 * RebootFrequency.
 */
using Crestron.Component.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace Crestron.Utilities.Models.ObjectComponents.UCEngine
{
    public class UCEngine_2_0_0 : DevicePropertyDocument
    {

        #region System
        public bool? IsWindowsUpdateEnabled { get; set; }
        #endregion

        #region Schema Version Upgrade & Downgrade
        public virtual JObject Upscale(JObject originalObject){ return originalObject; }

        public virtual JObject Downscale(JObject originalObject)
        {
            var updatedObject = JsonConvert.DeserializeObject<UCEngine_2_0_0>(originalObject.ToString());
            return JObject.Parse(JsonConvert.SerializeObject(updatedObject));

        }
        #endregion
    }
}
