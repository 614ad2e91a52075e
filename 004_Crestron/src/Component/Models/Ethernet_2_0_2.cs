/*
 * Version 2.0.2 of the Ethernet model, adding IgmpVersion. Its Upscale works like Ethernet_2_0_1's
 * one level up, rebuilding through this class unless Version equals "2.0.2" exactly.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Crestron.Component.Models
{
    public class Ethernet_2_0_2 : Ethernet_2_0_1
    {
        private string CurrentVersion = "2.0.2";

        public string IgmpVersion { get; set; }

        public override JObject Upscale(JObject originalObject)
        {
            string originalVersion = (string)originalObject.SelectToken("Version");

            // This is plain ordinal string equality, not a numeric comparison, so a newer version
            // such as "2.0.3" is also rebuilt and loses properties this class lacks.
            if ((originalVersion != null) && originalVersion.Equals(this.CurrentVersion))
                return originalObject;

            Ethernet_2_0_2 module = JsonConvert.DeserializeObject<Ethernet_2_0_2>(base.Upscale(originalObject).ToString());
            return JObject.Parse(JsonConvert.SerializeObject(module));

        }

        /// <summary>
        /// Falls through to Ethernet_2_0_1.Downscale and on to the base, so the input comes back
        /// unchanged.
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
