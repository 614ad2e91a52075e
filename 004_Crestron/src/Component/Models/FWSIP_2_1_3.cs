/*
 * Adds the 2.1.3 step to the FWSIP chain; Downscale chooses this class's shape by Version, and
 * sanitizing defers to FWSIP_2_1_2.
 */
using Crestron.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Crestron.Component.Models
{
    [DatabaseDocument]
    public partial class FWSIP_2_1_3 : FWSIP_2_1_2
    {
        private string CurrentVersion = "2.1.3";

        public override JObject Downscale(JObject originalObject)
        {
            var version = (string)originalObject.SelectToken("Version");
            // This is an exact string match, not the numeric Compare used by other classes.
            // Version "2.1.3" deserializes into FWSIP_2_1_3, while "2.1.4", "2.1.03" or an absent
            // Version fall through to FWSIP_2_1_2's Downscale.
            if (!string.IsNullOrEmpty(version)
                && version.Equals(CurrentVersion))
            {
                var newObj = JsonConvert.DeserializeObject<FWSIP_2_1_3>(originalObject.ToString());

                return JObject.FromObject(newObj);
            }

            return base.Downscale(originalObject);
        }

        public override JObject SanitizeDependencies(JObject originalObject)
        {
            return base.SanitizeDependencies(originalObject);
        }
    }
}
