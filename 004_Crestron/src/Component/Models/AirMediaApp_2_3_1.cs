/*
 * Defines the 2.3.1 shape of the AirMedia document, whose ConnectionDisplayOptions gains
 * ShowWirelessConnectionInfo. Upscale first lets the base chain lift an older document, then
 * re-serializes it through this model. Downscale keeps the 2.3.1 shape when the document's Version
 * is at least 2.3.1 and otherwise hands it to the base class. SanitizeDependencies runs the base
 * rules before its own, so the AirMediaApplicationDownloads cleanup happens ahead of the
 * ConnectionDisplayOptions rules.
 */
namespace Crestron.Component.Models
{
    using System;
    using Crestron.Utilities;
    using Crestron.Utilities.VersionComparison;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    [DatabaseDocument]
    public class AirMedia_2_3_1 : AirMedia_2_3_0
    {
        public new ConnectionDisplayOptions231 ConnectionDisplayOptions { get; set; }
        /// <summary>
        /// Compared with the document's "Version" token; being private, it is never seen by
        /// base-class methods.
        /// </summary>
        private string CurrentVersion = "2.3.1";
        public override JObject Upscale(JObject originalObject)
        {
            string version = (string)originalObject.SelectToken("Version");
            // Only a missing Version token forces the upgrade here; an empty string still reaches
            // Compare.
            if (version != null)
            {
                if (version.Compare(CurrentVersion) >= 0)
                    return originalObject;
            }

            AirMedia_2_3_0 lastAppicationJsonModel = JsonConvert.DeserializeObject<AirMedia_2_3_0>(base.Upscale(originalObject).ToString());
            var upscaledObject = JObject.Parse(JsonConvert.SerializeObject(lastAppicationJsonModel));
            // A present ConnectionDisplayOptions is replaced wholesale by this newly constructed
            // instance, so its earlier values are not carried into the 2.3.1 document; a null one
            // stays null.
            ConnectionDisplayOptions231 displayOptions = new ConnectionDisplayOptions231();
            if (lastAppicationJsonModel.ConnectionDisplayOptions != null)
            {
                upscaledObject["ConnectionDisplayOptions"] = JObject.Parse(JsonConvert.SerializeObject(displayOptions));
            }
            else
                upscaledObject["ConnectionDisplayOptions"] = null;
            // The final round trip through AirMedia_2_3_1 shapes the output to this model's
            // properties.
            AirMedia_2_3_1 newerAppicationJsonModel = JsonConvert.DeserializeObject<AirMedia_2_3_1>(upscaledObject.ToString());
            return JObject.Parse(JsonConvert.SerializeObject(newerAppicationJsonModel));
        }


        public override JObject Downscale(JObject originalObject)
        {
            string version = (string)originalObject.SelectToken("Version");
            if (!string.IsNullOrEmpty(version))
            {
                if (version.Compare(CurrentVersion) >= 0)
                {
                    AirMedia_2_3_1 lastAppicationJsonModel = JsonConvert.DeserializeObject<AirMedia_2_3_1>(originalObject.ToString());
                    return JObject.FromObject(lastAppicationJsonModel);
                }
            }
            return base.Downscale(originalObject);
        }

        // It is necessary to ensure that some nonsensical values are null
        //  to keep the Firmware and Portal from writing the values to the device.
        public override JObject SanitizeDependencies(JObject originalObject)
        {
            // Any exception is swallowed, and the object is returned with whatever edits were made
            // before it.
            try
            {
                originalObject = base.SanitizeDependencies(originalObject);

                //Connection Display Options
                JToken cdOptions = originalObject.SelectToken("ConnectionDisplayOptions");
                // Edits below are made in place on this nested token, which belongs to
                // originalObject.
                if (cdOptions != null && cdOptions.Type != JTokenType.Null)
                {
                    //// Connection Information Options Dependency

                    //Show WiFi Info
                    JToken cdShowWiFiInfo = cdOptions.SelectToken("ShowWirelessConnectionInfo");

                    // Only a missing or JSON-null ShowWirelessConnectionInfo takes the reset
                    // branch; a value of false still enters this branch.
                    if (cdShowWiFiInfo != null && cdShowWiFiInfo.Type != JTokenType.Null)
                    {
                        JToken cdInfoMode = cdOptions.SelectToken("WifiInfoMode");
                        // The mode match is case-insensitive through ToLower. Example:
                        // ShowWirelessConnectionInfo true, WifiInfoMode "External", ShowWifiSsid
                        // null and WifiSsidCustomString "x" ends with WifiSsidCustomString null,
                        // while WifiKeyCustomString depends on ShowWifiKey.
                        if (cdInfoMode != null && cdInfoMode.Type != JTokenType.Null && cdInfoMode.ToString().ToLower() == "external")
                        {
                            JToken cdShowWifiName = cdOptions.SelectToken("ShowWifiSsid");
                            JToken cdShowWifiPw = cdOptions.SelectToken("ShowWifiKey");
                            if (cdShowWifiName == null || cdShowWifiName.Type == JTokenType.Null)
                            {
                                cdOptions["WifiSsidCustomString"] = null;
                            }

                            if (cdShowWifiPw == null || cdShowWifiPw.Type == JTokenType.Null)
                            {
                                cdOptions["WifiKeyCustomString"] = null;
                            }
                        }

                        else if (cdInfoMode != null && cdInfoMode.Type != JTokenType.Null && cdInfoMode.ToString().ToLower() == "internal")
                        {
                            // In internal mode, only WirelessCustomString depends on
                            // WirelessConnectionInfoMode; modes other than external and internal
                            // change nothing.
                            JToken wirelessString = cdOptions.SelectToken("WirelessConnectionInfoMode");
                            if (wirelessString == null || wirelessString.Type == JTokenType.Null)
                            {
                                cdOptions["WirelessCustomString"] = null;
                            }
                        }
                    }
                    else if (cdShowWiFiInfo == null || cdShowWiFiInfo.Type == JTokenType.Null)
                    {
                        // With no ShowWirelessConnectionInfo value, every dependent wireless
                        // option is set to JSON null.
                        cdOptions["ShowWifiSsid"] = null;
                        cdOptions["ShowWifiKey"] = null;
                        cdOptions["WirelessConnectionInfoMode"] = null;
                        cdOptions["WifiSsidCustomString"] = null;
                        cdOptions["WifiKeyCustomString"] = null;
                        cdOptions["WirelessCustomString"] = null;
                    }

                    originalObject["ConnectionDisplayOptions"] = cdOptions;
                }
            }
            catch (Exception)
            { }

            return originalObject;
        }
    }

    public class ConnectionDisplayOptions231 : ConnectionDisplayOptions230
    {
        /// <summary>
        /// Gets or sets defines what will be shown in the Wireless/ WiFi Connection Info section.  If Off, we will not show any connection BUTTON info.
        /// </summary>
        public bool? ShowWirelessConnectionInfo { get; set; }
    }
}
