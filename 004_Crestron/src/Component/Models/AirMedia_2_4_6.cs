using System.Collections.Generic;
using Crestron.Utilities;
using Crestron.Utilities.VersionComparison;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Crestron.Component.Models
{
    [DatabaseDocument]
    public class AirMedia_2_4_6 : AirMedia_2_4_5
    {
        string CurrentVersion = "2.4.6";

        public ConnectionDisplayOptions246 ConnectionDisplayOptions { get; set; }

        /// <summary>
        /// Upscale payload
        /// </summary>
        /// <param name="originalObject"></param>
        /// <returns></returns>
        public override JObject Upscale(JObject originalObject)
        {
            var originalVersion = (string)originalObject.SelectToken("Version");

            if (originalVersion != null && CompareVersionsExtension.Compare(originalVersion, CurrentVersion) >= 0)
                return originalObject;

            // Typed as AirMedia_2_3_1 only to see whether a ConnectionDisplayOptions section
            // exists.
            var lowerObj = JsonConvert.DeserializeObject<AirMedia_2_3_1>(base.Upscale(originalObject).ToString());
            var upscaledObj = JObject.Parse(JsonConvert.SerializeObject(lowerObj));
            var defaultOptions = new ConnectionDisplayOptions();

            // A present section is replaced by a default ConnectionDisplayOptions, so its earlier
            // values are not carried over; an absent one stays null.
            if (lowerObj.ConnectionDisplayOptions != null)
                upscaledObj["ConnectionDisplayOptions"] = JObject.Parse(JsonConvert.SerializeObject(defaultOptions));
            else
                upscaledObj["ConnectionDisplayOptions"] = null;

            // Round trip through this type fills members the 2.4.6 shape adds, such as
            // WirelessConnectionInfoMode, with nulls.
            var typedObj = JsonConvert.DeserializeObject<AirMedia_2_4_6>(upscaledObj.ToString());
            return JObject.Parse(JsonConvert.SerializeObject(typedObj));
        }

        /// <summary>
        /// downscale payload
        /// </summary>
        /// <param name="originalObject"></param>
        /// <returns></returns>
        public override JObject Downscale(JObject originalObject)
        {
            var originalVersion = (string)originalObject.SelectToken("Version");

            // A null or empty Version, or one below 2.4.6, goes down the base chain.
            if (!string.IsNullOrEmpty(originalVersion) && CompareVersionsExtension.Compare(originalVersion, CurrentVersion) >= 0)
            {
                var typedObj = JsonConvert.DeserializeObject<AirMedia_2_4_6>(originalObject.ToString());
                return JObject.FromObject(typedObj);
            }
            return base.Downscale(originalObject);
        }

        public override JObject SanitizeDependencies(JObject originalObject)
        {
            originalObject = base.SanitizeDependencies(originalObject);
            return originalObject;
        }
    }

    public class ConnectionDisplayOptions246 : ConnectionDisplayOptions231
    {
        /// <summary>
        /// Added in 2.4.6 on top of the 2.3.1 display options.
        /// </summary>
        public string WirelessConnectionInfoMode { get; set; }

        public string WirelessCustomString { get; set; }
    }
}
