using System.Collections.Generic;
using Crestron.Utilities;
using Crestron.Utilities.VersionComparison;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Crestron.Component.Models
{
    /// <summary>
    /// A device AirMedia property document.
    /// </summary>
    public class AirMedia_2_0_0 : DevicePropertyDocument
    {
        /// <summary>
        /// Each AirMedia level keeps its own private CurrentVersion; each method reads its own
        /// class's value.
        /// </summary>
        string CurrentVersion = "2.0.0";

        public string LoginCodeMode { get; set; }

        public string LoginCode { get; set; }

        public List<string> EthernetAdaptersToUse { get; set; }

        /// <summary>
        /// Upscale payload
        /// </summary>
        /// <param name="originalObject"></param>
        /// <returns></returns>
        public virtual JObject Upscale(JObject originalObject)
        {
            // Base of the upscale chain: returns the same instance unchanged.
            return originalObject;
        }

        /// <summary>
        /// downscale payload
        /// </summary>
        /// <param name="originalObject"></param>
        /// <returns></returns>
        public virtual JObject Downscale(JObject originalObject)
        {
            // Round trip through the 2.0.0 type, so members added by later versions are dropped.
            var typedObj = JsonConvert.DeserializeObject<AirMedia_2_0_0>(originalObject.ToString());
            return JObject.Parse(JsonConvert.SerializeObject(typedObj));
        }

        public virtual JObject SanitizeDependencies(JObject originalObject)
        {
            var jLoginCodeMode = originalObject.SelectToken("LoginCodeMode");

            // LoginCode is cleared unless LoginCodeMode is "fixed", case ignored; a missing or
            // null mode clears it too.
            if (jLoginCodeMode == null || jLoginCodeMode.Type == JTokenType.Null || jLoginCodeMode.ToString().ToLower() != "fixed")
            {
                originalObject["LoginCode"] = null;
            }

            // Mutates the given object and returns that same instance.
            return originalObject;
        }
    }
}
