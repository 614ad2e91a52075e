/*
 * Defines the 2.4.1 level of the AirMedia document, adding a dictionary of AvailableAdaptersEntry
 * values keyed by string. Upscale lifts older documents through the base chain and then through
 * this model. Downscale stops at this level once the document's Version reaches 2.4.1, and
 * sanitizing is left to the base chain.
 */
namespace Crestron.Component.Models
{
    using System;
    using Crestron.Utilities;
    using Crestron.Utilities.VersionComparison;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System.Collections.Generic;

    [DatabaseDocument]
    public class AirMedia_2_4_1 : AirMedia_2_3_1
    {
        /// <summary>
        /// Gets or sets the available adapters and their data.
        /// </summary>
        public Dictionary<string, AvailableAdaptersEntry> AvailableAdapters { get; set; }
        private string CurrentVersion = "2.4.1";
        public override JObject Upscale(JObject originalObject)
        {
            string version = (string)originalObject.SelectToken("Version");
            // Example: Version "2.3.1" is below 2.4.1, so base.Upscale runs first and the round
            // trip below reshapes the result to AirMedia_2_4_1's properties.
            if (version != null)
            {
                if (version.Compare(CurrentVersion) >= 0)
                    return originalObject;
            }
            AirMedia_2_4_1 lastAppicationJsonModel = JsonConvert.DeserializeObject<AirMedia_2_4_1>(base.Upscale(originalObject).ToString());
            return JObject.Parse(JsonConvert.SerializeObject(lastAppicationJsonModel));
        }        
        

        public override JObject Downscale(JObject originalObject)
        {
            string version = (string)originalObject.SelectToken("Version");
            if (!string.IsNullOrEmpty(version))
            {
                if (version.Compare(CurrentVersion) >= 0)
                {
                    AirMedia_2_4_1 lastAppicationJsonModel = JsonConvert.DeserializeObject<AirMedia_2_4_1>(originalObject.ToString());
                    return JObject.FromObject(lastAppicationJsonModel);
                }
            }
            return base.Downscale(originalObject);
        }

        public override JObject SanitizeDependencies(JObject originalObject)
        {
            // Base rules, including the ConnectionDisplayOptions cleanup from AirMedia_2_3_1, run
            // unchanged.
            originalObject = base.SanitizeDependencies(originalObject);            
            return originalObject;            
        }
    }
}
