/*
 * Adds the 2.0.4 step to the AirMedia chain, carrying Miracast settings. Upscale returns input at
 * 2.0.4 or newer unchanged, otherwise migrates through the 2.0.3 step and reshapes the result as
 * 2.0.4. Downscale keeps 2.0.4-or-newer objects and passes lower or missing versions to 2.0.3.
 * SanitizeDependencies runs the inherited rules before cleaning the nested Miracast object with
 * Miracast's own rules.
 */
using Crestron.Utilities.Models.ObjectComponents.FeatureConfig;
using Newtonsoft.Json.Linq;
using static Crestron.Utilities.VersionComparison.CompareVersionsExtension;
using Newtonsoft.Json;

namespace Crestron.Component.Models
{
    public class AirMedia_2_0_4 : AirMedia_2_0_3
    {
        private string CurrentVersion { get; set; } = "2.0.4";

        public Miracast Miracast { get; set; }
        public override JObject Upscale(JObject originalObject)
        {
            string version = (string)originalObject.SelectToken("Version");
            if (version != null && version.Compare(CurrentVersion) >= 0)
                return originalObject;

            // Miracast has no older counterpart, so nothing is translated here; the base result is
            // only reshaped.
            AirMedia_2_0_4 tempResult = JsonConvert.DeserializeObject<AirMedia_2_0_4>(base.Upscale(originalObject).ToString());
            return JObject.Parse(JsonConvert.SerializeObject(tempResult));
        }
        public override JObject Downscale(JObject originalObject)
        {
            string version = (string)originalObject.SelectToken("Version");
            // An empty Version counts as missing and goes to the 2.0.3 step.
            if (!string.IsNullOrEmpty(version) && version.Compare(CurrentVersion) >= 0)
            {
                AirMedia_2_0_4 airMedia = JsonConvert.DeserializeObject<AirMedia_2_0_4>(originalObject.ToString());
                return JObject.FromObject(airMedia);
            }
            return base.Downscale(originalObject); //Downscaling 2_0_3 object
        }

        public override JObject SanitizeDependencies(JObject originalObject)
        {
            originalObject = base.SanitizeDependencies(originalObject);
            var jToken = originalObject.SelectToken("Miracast");
            if (jToken != null && jToken.Type != JTokenType.Null)
            {
                // Deserialised only to reach Miracast.SanitizeDependencies, which edits a fresh
                // JObject parsed from the token; that cleaned copy then replaces the Miracast
                // property.
                Miracast miracast = JsonConvert.DeserializeObject<Miracast>(jToken.ToString());
                JObject tempReuslt = miracast.SanitizeDependencies(JObject.Parse(jToken.ToString()));
                originalObject["Miracast"] = tempReuslt;
            }
            return originalObject;
        }
    }
}
