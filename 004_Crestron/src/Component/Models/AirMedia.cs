/*
 * Top of the AirMedia document version chain. It adds ConnectionDisplayOptions typed as the newest
 * options class and follows the same upscale and downscale pattern with its own private version
 * string. Sanitizing is left entirely to the base chain.
 */
namespace Crestron.Component.Models
{
    using System;
    using Crestron.Utilities;
    using Crestron.Utilities.VersionComparison;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    [DatabaseDocument]
    public class AirMedia : AirMedia_2_8_0
    {
        /// <summary>
        /// Gets or sets the Connection Display Options
        /// </summary>
        public ConnectionDisplayOptions ConnectionDisplayOptions { get; set; }
        /// <summary>
        /// This field is private, so only this class's methods read it; each base class compares
        /// against its own copy. Example: a document with Version "2.6.1" compares &gt;= "2.5.1",
        /// so Upscale returns it untouched.
        /// </summary>
        private string CurrentVersion = "2.5.1";
        public override JObject Upscale(JObject originalObject)
        {
            string version = (string)originalObject.SelectToken("Version");
            if (!string.IsNullOrEmpty(version))
            {
                if (version.Compare(CurrentVersion) >= 0)
                    return originalObject;
            }
            // A document below 2.5.1, or one with a missing or empty Version, is lifted by the
            // whole base chain first. The round trip through AirMedia then ignores any JSON
            // members the model lacks.
            AirMedia lastAppicationJsonModel = JsonConvert.DeserializeObject<AirMedia>(base.Upscale(originalObject).ToString());
            return JObject.Parse(JsonConvert.SerializeObject(lastAppicationJsonModel));

        }

        public override JObject Downscale(JObject originalObject)
        {
            string version = (string)originalObject.SelectToken("Version");
            if (!string.IsNullOrEmpty(version))
            {
                if (version.Compare(CurrentVersion) >= 0)
                {
                    AirMedia lastAppicationJsonModel = JsonConvert.DeserializeObject<AirMedia>(originalObject.ToString());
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
