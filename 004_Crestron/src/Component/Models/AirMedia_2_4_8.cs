/*
 * Defines the 2.4.8 level of the AirMedia document, adding the optional IsCanvasControlEnabled
 * flag. Upscale sends older documents through the base chain first and then reshapes them through
 * this model. Downscale keeps this shape once Version is at least 2.4.8 and otherwise defers to
 * the base, and sanitizing adds no rules.
 */
namespace Crestron.Component.Models
{
    using System;
    using Crestron.Utilities;
    using Crestron.Utilities.VersionComparison;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    [DatabaseDocument]
    public class AirMedia_2_4_8 : AirMedia_2_4_7
    {
        /// <summary>
        /// Gets or sets a value indicating whether the user is authorized to put local button  controls on the Canvas or Connect page.
        /// 
        /// This is used to determine Canvas Header Controls and Start/Stop Sharing buttons
        /// </summary>
        public bool? IsCanvasControlEnabled { get; set; }

        private string CurrentVersion = "2.4.8";
        public override JObject Upscale(JObject originalObject)
        {
            string version = (string)originalObject.SelectToken("Version");
            // Example: Version "2.4.7" is below 2.4.8, so AirMedia_2_4_7.Upscale is called, finds
            // its own version met and returns the object unchanged. The round trip below then
            // reshapes it for 2.4.8.
            if (version != null)
            {
                if (version.Compare(CurrentVersion) >= 0)
                    return originalObject;
            }
            AirMedia_2_4_8 lastAppicationJsonModel = JsonConvert.DeserializeObject<AirMedia_2_4_8>(base.Upscale(originalObject).ToString());
            return JObject.Parse(JsonConvert.SerializeObject(lastAppicationJsonModel));
        }

        public override JObject Downscale(JObject originalObject)
        {
            string version = (string)originalObject.SelectToken("Version");
            if (!string.IsNullOrEmpty(version))
            {
                if (version.Compare(CurrentVersion) >= 0)
                {
                    AirMedia_2_4_8 lastAppicationJsonModel = JsonConvert.DeserializeObject<AirMedia_2_4_8>(originalObject.ToString());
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
