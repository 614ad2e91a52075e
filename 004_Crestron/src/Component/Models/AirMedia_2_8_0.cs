/*
 * Defines the 2.8.0 level of the AirMedia document, adding SystemMode and the list of
 * SystemModesSupported. Its Upscale and Downscale follow the chain pattern with the private
 * version 2.8.0, and it inherits sanitizing from AirMedia_2_6_1 unchanged.
 */
namespace Crestron.Component.Models
{
    using System;
    using System.Collections.Generic;
    using Crestron.Utilities;
    using Crestron.Utilities.VersionComparison;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    [DatabaseDocument]
    public class AirMedia_2_8_0 : AirMedia_2_6_1
    {
        /// <summary>
        /// Gets or sets the current user defined system mode --AMCLOUD 1712
        /// </summary>
        public string SystemMode { get; set; }

        /// <summary>
        /// Gets or sets a value of the supported system modes  
        /// </summary>
        public List<string> SystemModesSupported { get; set; }
        private string CurrentVersion = "2.8.0";
        public override JObject Upscale(JObject originalObject)
        {
            string version = (string)originalObject.SelectToken("Version");
            // A document already at or above 2.8.0 is returned as given; otherwise the base chain
            // lifts it before the round trip through this model.
            if (version != null)
            {
                if (version.Compare(CurrentVersion) >= 0)
                    return originalObject;
            }
            AirMedia_2_8_0 lastAppicationJsonModel = JsonConvert.DeserializeObject<AirMedia_2_8_0>(base.Upscale(originalObject).ToString());
            return JObject.Parse(JsonConvert.SerializeObject(lastAppicationJsonModel));
        }

        public override JObject Downscale(JObject originalObject)
        {
            string version = (string)originalObject.SelectToken("Version");
            if (!string.IsNullOrEmpty(version))
            {
                // Example: Version "2.6.1" is below 2.8.0, so Downscale falls to AirMedia_2_6_1,
                // which keeps its own shape.
                if (version.Compare(CurrentVersion) >= 0)
                {
                    AirMedia_2_8_0 lastAppicationJsonModel = JsonConvert.DeserializeObject<AirMedia_2_8_0>(originalObject.ToString());
                    return JObject.FromObject(lastAppicationJsonModel);
                }
            }
            return base.Downscale(originalObject);
        }
    }
}
