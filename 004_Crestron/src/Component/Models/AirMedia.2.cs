using System.Collections.Generic;
using Crestron.Utilities;
using Crestron.Utilities.VersionComparison;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Crestron.Component.Models
{
    /// <summary>
    /// A device AirMedia property document.
    /// </summary>
    public class AirMedia_2_0_0 : DevicePropertyDocument
    {
        /// <summary>
        /// Each AirMedia level keeps its own private CurrentVersion; each method reads its own
        /// class's value.
        /// </summary>
        string CurrentVersion = "2.0.0";

        public string LoginCodeMode { get; set; }

        public string LoginCode { get; set; }

        public List<string> EthernetAdaptersToUse { get; set; }

        /// <summary>
        /// Upscale payload
        /// </summary>
        /// <param name="originalObject"></param>
        /// <returns></returns>
        public virtual JObject Upscale(JObject originalObject)
        {
            // Base of the upscale chain: returns the same instance unchanged.
            return originalObject;
        }

        /// <summary>
        /// downscale payload
        /// </summary>
        /// <param name="originalObject"></param>
        /// <returns></returns>
        public virtual JObject Downscale(JObject originalObject)
        {
            // Round trip through the 2.0.0 type, so members added by later versions are dropped.
            var typedObj = JsonConvert.DeserializeObject<AirMedia_2_0_0>(originalObject.ToString());
            return JObject.Parse(JsonConvert.SerializeObject(typedObj));
        }

        public virtual JObject SanitizeDependencies(JObject originalObject)
        {
            var jLoginCodeMode = originalObject.SelectToken("LoginCodeMode");

            // LoginCode is cleared unless LoginCodeMode is "fixed", case ignored; a missing or
            // null mode clears it too.
            if (jLoginCodeMode == null || jLoginCodeMode.Type == JTokenType.Null || jLoginCodeMode.ToString().ToLower() != "fixed")
            {
                originalObject["LoginCode"] = null;
            }

            // Mutates the given object and returns that same instance.
            return originalObject;
        }
    }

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
