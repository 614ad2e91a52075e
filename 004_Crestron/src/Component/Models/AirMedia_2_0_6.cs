/*
 * Adds the 2.0.6 step to the AirMedia chain with a session type and a certificate-required flag.
 * Upscale leaves 2.0.6-or-newer input alone and otherwise reshapes the 2.0.5 result; Downscale
 * keeps 2.0.6-or-newer objects and hands the rest to 2.0.5. No sanitising rule of its own is
 * added.
 */
using Crestron.Utilities.Models.ObjectComponents.FeatureConfig;
using Newtonsoft.Json.Linq;
using static Crestron.Utilities.VersionComparison.CompareVersionsExtension;
using Newtonsoft.Json;

namespace Crestron.Component.Models
{
    public class AirMedia_2_0_6 : AirMedia_2_0_5
    {
        /// <summary>
        /// Own private copy; the base steps still test their own versions.
        /// </summary>
        private string CurrentVersion { get; set; } = "2.0.6";
        public string SessionType {get;set;}
        public bool? IsCertificateRequired { get; set; }
        public override JObject Upscale(JObject originalObject)
        {
            string version = (string)originalObject.SelectToken("Version");
            if (version != null && version.Compare(CurrentVersion) >= 0)
                return originalObject;
            
            // Neither new field has an older source, so they stay null after migration.
            AirMedia_2_0_6 tempResult = JsonConvert.DeserializeObject<AirMedia_2_0_6>(base.Upscale(originalObject).ToString());
            return JObject.Parse(JsonConvert.SerializeObject(tempResult));
        }
        public override JObject Downscale(JObject originalObject)
        {
            string version = (string)originalObject.SelectToken("Version");
            // Example: Version "2.0.5" goes to the 2.0.5 step, which keeps it as 2.0.5.
            if (!string.IsNullOrEmpty(version) && version.Compare(CurrentVersion) >= 0)
            {
                AirMedia_2_0_6 airMedia = JsonConvert.DeserializeObject<AirMedia_2_0_6>(originalObject.ToString());
                return JObject.FromObject(airMedia);
            }
            return base.Downscale(originalObject); //Downscaling 2_0_5 object
        }

        public override JObject SanitizeDependencies(JObject originalObject)
        {
            // Only the inherited rules run, ending with the Miracast and display-option cleanup.
            originalObject = base.SanitizeDependencies(originalObject);

            return originalObject;
        }
    }
}
