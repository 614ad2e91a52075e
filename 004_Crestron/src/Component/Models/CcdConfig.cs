using System;
using System.Net.Http;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Microsoft.ApplicationInsights;
using Microsoft.AspNet.SignalR.Client;
using Microsoft.AspNet.SignalR;

using Crestron.Utilities;
using Crestron.Utilities.VersionComparison;

namespace Crestron.Component.Models
{
    /// <summary>
    /// Connected-device config at schema 2.3.0. It adds Name and IpIdConfig to the 2.2.0 shape.
    /// </summary>
    public class CcdConfig : CcdConfig_2_2_0
    {
        private string CurrentVersion = "2.3.0";

        public string Name { get; set; }

        public IpIdConfig IpIdConfig { get; set; }

        /// <summary>
        /// Upscale the object to the current version
        /// While Upscale, new version attributes should add to the object
        /// </summary>
        /// <param name="originalObject"></param>
        public override JObject Upscale(JObject originalObject)
        {
            string versionString = (string)originalObject.SelectToken("Version");
            // A document already at or above 2.3.0 is returned as the same instance, not re-read.
            if (!string.IsNullOrEmpty(versionString) && !(versionString.Compare(CurrentVersion) < 0))
            {
                return originalObject;
            }
            else
            {
                // The older levels upgrade first. The result is then re-read as this type so that
                // Name and IpIdConfig appear.
                CcdConfig tempObj = JsonConvert.DeserializeObject<CcdConfig>(base.Upscale(originalObject).ToString());
                return JObject.Parse(JsonConvert.SerializeObject(tempObj));
            }
        }

        /// <summary>
        /// Downscale the object to the current version
        /// While downscale, previous version attributes should add to the object
        /// </summary>
        /// <param name="originalObject"></param>
        public override JObject Downscale(JObject originalObject)
        {
            string versionString = (string)originalObject.SelectToken("Version");
            // At or above 2.3.0 the same instance is returned unchanged. Only older documents go
            // down the chain.
            if (!string.IsNullOrEmpty(versionString) && !(versionString.Compare(CurrentVersion) < 0))
            {
                return originalObject;
            }
            else
            {
                JObject tempObj = base.Downscale(originalObject);
                
                //Return the downscaled object
                return tempObj;
            }
        }
    }
}
