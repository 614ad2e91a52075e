using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace Crestron.Component.Models
{
    /// <summary>
    /// Represents the document type for all display device CCD ConfigURation data.
    /// </summary> 
    public class CcdConfig_2_2_0 : CcdConfig_2_1_2
    {
        /// <summary>
        /// Version this model matches exactly. Upscale and Downscale return a document untouched
        /// only when its "Version" equals this text.
        /// </summary>
        private string CurrentVersion = "2.2.0";

        public bool? IsDMEndPointPort { get; set; }

        /// <summary>
        /// Updates passed IcdConfig version from 2.2.0 to current version
        /// </summary>
        /// <param name="originalObject"> IcdConfig JObject that needs to be validated by latest model</param>
        /// <returns>Upscaled IcdConfig JObject</returns>
        public override JObject Upscale(JObject originalObject)
        {
            // A missing "Version" token reads as null, so such documents go through the base
            // conversion instead of being returned as they are.
            string version = (string)originalObject.SelectToken("Version");
            if(version != null && version.Equals(CurrentVersion))
                return originalObject;
            // Round-tripping through CcdConfig gives the result the property set of CcdConfig, not
            // the property set of the input.
            var upScaledCcdConfig = JsonConvert.DeserializeObject<CcdConfig>(base.Upscale(originalObject).ToString());
            return JObject.Parse(JsonConvert.SerializeObject(upScaledCcdConfig));
        }

        /// <summary>
        /// Downscales passed IcdConfig to previous version which is 2.2.0
        /// </summary>
        /// <param name="originalObject"> IcdConfig JObject that needs to be validated by corresponding model</param>
        /// <returns>A CcdConfig object validated by this version.</returns>
        public override JObject Downscale(JObject originalObject)
        {
            string version = (string)originalObject.SelectToken("Version");
            if(version != null && version.Equals(CurrentVersion))
                return originalObject;
            // This version adds no downscale step of its own, so the base does the whole
            // conversion to the older shape.
            var downScaledCcdConfig = base.Downscale(originalObject);
            return downScaledCcdConfig;
        }
    }
}
