/*
 * Adds IsSshEnabled to the Ethernet model as version 2.0.1. Upscale returns JSON tagged exactly
 * "2.0.1" as is. Any other JSON is read into this class and written back, so unknown properties
 * drop and IsSshEnabled appears as null when absent.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Crestron.Component.Models
{
    public class Ethernet_2_0_1 : Ethernet_2_0_0
    {
        private string CurrentVersion = "2.0.1";

        public bool? IsSshEnabled { get; set; }

        public override JObject Upscale(JObject originalObject)
        {
            string originalVersion = (string)originalObject.SelectToken("Version");

            if ((originalVersion != null) && originalVersion.Equals(this.CurrentVersion))
                return originalObject;

            Ethernet_2_0_1 module = JsonConvert.DeserializeObject<Ethernet_2_0_1>(base.Upscale(originalObject).ToString());
            return JObject.Parse(JsonConvert.SerializeObject(module));

        }

        /// <summary>
        /// Every path returns originalObject unchanged, since the base Downscale is the identity.
        /// </summary>
        public override JObject Downscale(JObject originalObject)
        {
            string originalVersion = (string)originalObject.SelectToken("Version");

            if ((originalVersion != null) && originalVersion.Equals(this.CurrentVersion))
                return originalObject;

            return base.Downscale(originalObject);
        }
    }
}
