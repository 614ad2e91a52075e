/*
 * Adds the 2.0.7 step to the AirMedia chain with one secure-connections flag. Upscale returns
 * input at 2.0.7 or newer unchanged and otherwise reshapes the 2.0.6 result; Downscale keeps
 * 2.0.7-or-newer objects and passes the rest down one step. SanitizeDependencies only runs the
 * inherited rules.
 */
using Crestron.Utilities.Models.ObjectComponents.FeatureConfig;
using Newtonsoft.Json.Linq;
using static Crestron.Utilities.VersionComparison.CompareVersionsExtension;
using Newtonsoft.Json;

namespace Crestron.Component.Models
{
    public class AirMedia_2_0_7 : AirMedia_2_0_6
    {
        /// <summary>
        /// Private, so this "2.0.7" check applies only inside this class's methods.
        /// </summary>
        private string CurrentVersion { get; set; } = "2.0.7";
        public bool? OnlyAllowSecureConnections { get; set; }
        public override JObject Upscale(JObject originalObject)
        {
            string version = (string)originalObject.SelectToken("Version");
            if (version != null && version.Compare(CurrentVersion) >= 0)
                return originalObject;
            
            // OnlyAllowSecureConnections has no older source and stays null after migration.
            AirMedia_2_0_7 tempResult = JsonConvert.DeserializeObject<AirMedia_2_0_7>(base.Upscale(originalObject).ToString());
            return JObject.Parse(JsonConvert.SerializeObject(tempResult));
        }
        public override JObject Downscale(JObject originalObject)
        {
            string version = (string)originalObject.SelectToken("Version");
            // Input at "2.0.6" falls to the 2.0.6 step.
            if (!string.IsNullOrEmpty(version) && version.Compare(CurrentVersion) >= 0)
            {
                AirMedia_2_0_7 airMedia = JsonConvert.DeserializeObject<AirMedia_2_0_7>(originalObject.ToString());
                return JObject.FromObject(airMedia);
            }
            return base.Downscale(originalObject); //Downscaling 2_0_6 object
        }

        public override JObject SanitizeDependencies(JObject originalObject)
        {
            originalObject = base.SanitizeDependencies(originalObject);
            
            return originalObject;
        }
    }
}
