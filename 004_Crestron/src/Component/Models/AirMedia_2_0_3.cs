/*
 * Adds the 2.0.3 step to the AirMedia version chain. Upscale first lets the 2.0.1 step migrate
 * older JSON, then turns the older boolean display flags into one ConnectionInfoMode and reshapes
 * the result as 2.0.3. Downscale keeps objects already at 2.0.3 or newer and hands anything else
 * to the 2.0.1 step. SanitizeDependencies runs the inherited rules, then clears CustomString
 * unless the mode is Custom.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System;
using static Crestron.Utilities.VersionComparison.CompareVersionsExtension;

namespace Crestron.Component.Models
{
    public class AirMedia_2_0_3 : AirMedia_2_0_1
    {
        /// <summary>
        /// Private, so each class in the chain compares against its own copy; a subclass calling
        /// base.Upscale still gets the "2.0.3" check here.
        /// </summary>
        private string CurrentVersion { get; set; } = "2.0.3";

        public bool? IsEnabled { get; set; }

        public bool? ShowLoginCode { get; set; }

        public ConnectionDisplayOptions203 ConnectionDisplayOptions { get; set; }

        public override JObject Upscale(JObject originalObject)
        {
            string version = (string)originalObject.SelectToken("Version");
            // Compare of zero or more means the input is already 2.0.3 or newer and is returned
            // untouched; a missing Version falls through to migration.
            if (version != null && version.Compare(CurrentVersion) >= 0)
                return originalObject;

            // The base step runs first, so migration climbs one version at a time; tempObj gives
            // typed access to the old flags while airMediaObj is the JSON being edited.
            AirMedia_2_0_1 tempObj = JsonConvert.DeserializeObject<AirMedia_2_0_1>(base.Upscale(originalObject).ToString());
            JObject airMediaObj = JObject.Parse(JsonConvert.SerializeObject(tempObj));

            ConnectionDisplayOptions203 connDispOptions = new ConnectionDisplayOptions203();
            if (tempObj.ConnectionDisplayOptions != null)
            {
                // Checked in priority order Custom, domain, host, IP: with DisplayCustomString
                // false and both DisplayHostName and DisplayIpAddress true, the mode becomes Host.
                // If no flag is true the mode stays null.
                if (tempObj.ConnectionDisplayOptions.DisplayCustomString.HasValue && tempObj.ConnectionDisplayOptions.DisplayCustomString.Value)
                    connDispOptions.ConnectionInfoMode = ConnectionInfoMode.Custom;
                else if (tempObj.ConnectionDisplayOptions.DisplayDomainName.HasValue && tempObj.ConnectionDisplayOptions.DisplayDomainName.Value)
                    connDispOptions.ConnectionInfoMode = ConnectionInfoMode.HostAndDomain;
                else if (tempObj.ConnectionDisplayOptions.DisplayHostName.HasValue && tempObj.ConnectionDisplayOptions.DisplayHostName.Value)
                    connDispOptions.ConnectionInfoMode = ConnectionInfoMode.Host;
                else if (tempObj.ConnectionDisplayOptions.DisplayIpAddress.HasValue && tempObj.ConnectionDisplayOptions.DisplayIpAddress.Value)
                    connDispOptions.ConnectionInfoMode = ConnectionInfoMode.IPAddress;

                // Copied whatever the chosen mode; SanitizeDependencies is what clears it when the
                // mode is not Custom.
                connDispOptions.CustomString = tempObj.ConnectionDisplayOptions.CustomString;
                airMediaObj["ConnectionDisplayOptions"] = JObject.Parse(JsonConvert.SerializeObject(connDispOptions));
            }
            else
                airMediaObj["ConnectionDisplayOptions"] = null;

            // Round trip through AirMedia_2_0_3 gives the output this version's property set.
            AirMedia_2_0_3 finalObj = JsonConvert.DeserializeObject<AirMedia_2_0_3>(airMediaObj.ToString());
            return JObject.Parse(JsonConvert.SerializeObject(finalObj));
        }

        public override JObject Downscale(JObject originalObject)
        {
            string version = (string)originalObject.SelectToken("Version");
            // Version 2.0.3 or newer is reshaped as 2.0.3; lower or missing goes to the 2.0.1
            // downscale.
            if (version != null && version.Compare(CurrentVersion) >= 0)
            {
                AirMedia_2_0_3 airMedia = JsonConvert.DeserializeObject<AirMedia_2_0_3>(originalObject.ToString());
                return JObject.FromObject(airMedia);
            }
            return base.Downscale(originalObject); //Downscaling 2_0_1 object
        }
        public override JObject SanitizeDependencies(JObject originalObject)
        {
            originalObject = base.SanitizeDependencies(originalObject);
            var jToken = originalObject.SelectToken("ConnectionDisplayOptions");
            if (jToken != null && jToken.Type != JTokenType.Null)
            {
                JToken connectionInfoMode = jToken.SelectToken("ConnectionInfoMode");
                // Case-insensitive match against the enum name "Custom"; a missing or null mode
                // also clears CustomString.
                if (connectionInfoMode == null || connectionInfoMode.Type == JTokenType.Null || connectionInfoMode.ToString().ToLower() != ConnectionInfoMode.Custom.ToString().ToLower())
                {
                    //Removing CustomString if ConnectionInfoMode is not set to CustomString
                    jToken["CustomString"] = null;
                }
                originalObject["ConnectionDisplayOptions"] = jToken;
            }
            return originalObject;
        }
    }
    /// <summary>
    /// 2.0.3 display options: one ConnectionInfoMode replaces the older per-field booleans.
    /// </summary>
    public class ConnectionDisplayOptions203
    {
        /// <summary>
        /// Written as the enum name, e.g. "Custom", which is the text SanitizeDependencies compares
        /// against.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public ConnectionInfoMode? ConnectionInfoMode { get; set; }

        public bool? ShowConnectionInfo { get; set; }

        public string CustomString { get; set; }

    }
}
