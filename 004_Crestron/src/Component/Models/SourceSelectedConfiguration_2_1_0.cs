/*
 * Adds the AirMedia-only auto routing switch. Its Downscale also skips Version and always returns
 * the 2.1.0 shape, so calls through it never reach SourceSelectedConfiguration_2_0_1's Downscale.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Crestron.Component.Models
{
    public class SourceSelectedConfiguration_2_1_0 : SourceSelectedConfiguration_2_0_1
    {
        private string CurrentVersion = "2.1.0";

        public bool? IsAirMediaAutoRoutingOnlyEnabled { get; set; }

        public override JObject Downscale(JObject originalObject)
        {
            var newObj = JsonConvert.DeserializeObject<SourceSelectedConfiguration_2_1_0>(originalObject.ToString());

            return JObject.FromObject(newObj);
        }
    }
}
