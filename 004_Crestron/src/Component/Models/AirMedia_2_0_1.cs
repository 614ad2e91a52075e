using System.Collections.Generic;
using Crestron.Utilities;
using Crestron.Utilities.VersionComparison;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Crestron.Component.Models
{
    public class AirMedia_2_0_1 : AirMedia_2_0_0
    {
        string CurrentVersion = "2.0.1";

        public ConnectionDisplayOptionsOld ConnectionDisplayOptions { get; set; }

        /// <summary>
        /// Upscale payload
        /// </summary>
        /// <param name="originalObject"></param>
        /// <returns></returns>
        public override JObject Upscale(JObject originalObject)
        {
            var originalVersion = (string)originalObject.SelectToken("Version");

            // 2.0.1 or newer is returned as is; a null Version always upgrades.
            if (originalVersion != null && CompareVersionsExtension.Compare(originalVersion, CurrentVersion) >= 0)
                return originalObject;

            // Base upscale first, then a round trip that adds ConnectionDisplayOptions as null.
            var typedObj = JsonConvert.DeserializeObject<AirMedia_2_0_1>(base.Upscale(originalObject).ToString());
            return JObject.Parse(JsonConvert.SerializeObject(typedObj));
        }

        /// <summary>
        /// downscale payload
        /// </summary>
        /// <param name="originalObject"></param>
        /// <returns></returns>
        public override JObject Downscale(JObject originalObject)
        {
            // No version check: every input ends in the 2.0.0 shape, without
            // ConnectionDisplayOptions.
            return JObject.Parse(base.Downscale(originalObject).ToString());
        }

        public override JObject SanitizeDependencies(JObject originalObject)
        {
            originalObject = base.SanitizeDependencies(originalObject);
            return originalObject;
        }
    }

    /// <summary>
    /// The Display flags are public fields; Json.NET serializes them like properties.
    /// </summary>
    public class ConnectionDisplayOptionsOld
    {
        public bool? DisplayIpAddress;

        public bool? DisplayHostName;

        public bool? DisplayDomainName;

        public bool? DisplayCustomString;

        public string CustomString { get; set; }
    }
}
