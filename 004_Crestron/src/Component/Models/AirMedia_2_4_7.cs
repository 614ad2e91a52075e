/*
 * Defines the 2.4.7 level of the AirMedia document, adding an optional unsigned InactivityTimeout.
 * Upscale lets the base chain lift older documents before reshaping them through this model.
 * Downscale stops here once Version reaches 2.4.7, and sanitizing defers to the base.
 */
namespace Crestron.Component.Models
{
    using System;
    using Crestron.Utilities;
    using Crestron.Utilities.VersionComparison;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    [DatabaseDocument]
    public class AirMedia_2_4_7 : AirMedia_2_4_6
    {
        /// <summary>
        /// Gets or sets the Inactivity Timeout for the shut down of AirMedia if no one is connected 
        /// </summary>
        public uint? InactivityTimeout { get; set; }

        private string CurrentVersion = "2.4.7";
        public override JObject Upscale(JObject originalObject)
        {
            string version = (string)originalObject.SelectToken("Version");
            if (version != null)
            {
                if (version.Compare(CurrentVersion) >= 0)
                    return originalObject;
            }
            // Example: Version "2.4.5" is lower than 2.4.7, so base.Upscale runs first and this
            // round trip then reshapes the result to AirMedia_2_4_7's properties.
            AirMedia_2_4_7 lastAppicationJsonModel = JsonConvert.DeserializeObject<AirMedia_2_4_7>(base.Upscale(originalObject).ToString());
            return JObject.Parse(JsonConvert.SerializeObject(lastAppicationJsonModel));
        }

        public override JObject Downscale(JObject originalObject)
        {
            string version = (string)originalObject.SelectToken("Version");
            if (!string.IsNullOrEmpty(version))
            {
                // A missing or empty Version never matches here and passes down to the base class.
                if (version.Compare(CurrentVersion) >= 0)
                {
                    AirMedia_2_4_7 lastAppicationJsonModel = JsonConvert.DeserializeObject<AirMedia_2_4_7>(originalObject.ToString());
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
