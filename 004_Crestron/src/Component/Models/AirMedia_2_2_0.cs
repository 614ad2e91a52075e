/*
 * Defines the 2.2.0 level of the AirMedia document chain. It adds no properties over
 * AirMedia_2_0_7 and only routes upscale, downscale and sanitize calls through the base class.
 */
namespace Crestron.Component.Models
{
    using System;
    using Crestron.Utilities;
    using Crestron.Utilities.VersionComparison;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    public class AirMedia_2_2_0 : AirMedia_2_0_7
    {
        private string CurrentVersion = "2.2.0";
        public override JObject Upscale(JObject originalObject)
        {
            string version = (string)originalObject.SelectToken("Version");
            if (version != null)
            {
                if (version.Compare(CurrentVersion) >= 0)
                    return originalObject;
            }
            // The lifted document is round-tripped through the AirMedia model, not AirMedia_2_2_0,
            // so its shape here follows AirMedia's properties.
            AirMedia lastAppicationJsonModel = JsonConvert.DeserializeObject<AirMedia>(base.Upscale(originalObject).ToString());
            return JObject.Parse(JsonConvert.SerializeObject(lastAppicationJsonModel));

        }

        public override JObject Downscale(JObject originalObject)
        {
            string version = (string)originalObject.SelectToken("Version");
            if (!string.IsNullOrEmpty(version))
            {
                // A Version at or above 2.2.0 is shaped as AirMedia_2_2_0; a lower, empty or
                // missing Version falls through to the base class.
                if (version.Compare(CurrentVersion) >= 0)
                {
                    AirMedia_2_2_0 lastAppicationJsonModel = JsonConvert.DeserializeObject<AirMedia_2_2_0>(originalObject.ToString());
                    return JObject.FromObject(lastAppicationJsonModel);
                }
            }
            return base.Downscale(originalObject);
        }

        public override JObject SanitizeDependencies(JObject originalObject)
        {
            originalObject = base.SanitizeDependencies(originalObject);
            return originalObject;
        }

    }
}
