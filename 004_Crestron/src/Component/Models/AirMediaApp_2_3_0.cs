namespace Crestron.Component.Models
{
    using System;
    using System.Collections.Generic;
    using Crestron.Utilities;
    using Crestron.Utilities.VersionComparison;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// The new ConnectionDisplayOptions and WirelessAccessPointSettings hide the inherited ones, so
    /// JSON under those keys binds to the newer types. Because the shape changes, Upscale rebuilds
    /// ConnectionDisplayOptions instead of relying on the round trip alone.
    /// </summary>
    [DatabaseDocument]
    public class AirMedia_2_3_0 : AirMedia_2_2_0
    {
        /// <summary>
        /// Gets or sets a value whether the Wireless Access Point mode is enabled
        /// </summary>
        public bool? IsWapModeEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value whether the landing page can be forced to display on target devices
        /// </summary>
        public bool? IsForceSecureLandingPageEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value whether the Canvas is enabled and available for use.
        /// </summary>
        public bool? IsCanvasEnabled { get; set; }

        /// <summary>
        /// Gets or sets the Canvas current configuration
        /// </summary>
        public string CanvasOptions { get; set; }

        ///<summary>
        /// Updated Connection Display Options
        /// </summary>
        public new ConnectionDisplayOptions230 ConnectionDisplayOptions { get; set; }

        /// <summary>
        /// Updated Wireless Access Point Settings
        /// </summary>
        public new WirelessAccessPointSettings WirelessAccessPointSettings { get; set; }

        /// <summary>
        /// Gets or sets the Application Info available for download from the landing page
        /// </summary>
        public Dictionary<string, AirMediaApplicationDownloads> AirMediaApplicationDownloads { get; set; }
        private string CurrentVersion = "2.3.0";
        public override JObject Upscale(JObject originalObject)
        {
            string version = (string)originalObject.SelectToken("Version");
            if (version != null)
            {
                if (version.Compare(CurrentVersion) >= 0)
                    return originalObject;
            }
            // The base result is read as AirMedia_2_0_3, so only members that model declares carry
            // into the next step.
            AirMedia_2_0_3 lastAppicationJsonModel = JsonConvert.DeserializeObject<AirMedia_2_0_3>(base.Upscale(originalObject).ToString());
            var upscaledObject = JObject.Parse(JsonConvert.SerializeObject(lastAppicationJsonModel));
            ConnectionDisplayOptions230 displayOptions = new ConnectionDisplayOptions230();
            // Only whether options existed carries over. A non-null value is replaced by a freshly
            // constructed ConnectionDisplayOptions230, and none of the earlier option values are
            // copied. A null value stays null.
            if (lastAppicationJsonModel.ConnectionDisplayOptions != null)
            {
                upscaledObject["ConnectionDisplayOptions"] = JObject.Parse(JsonConvert.SerializeObject(displayOptions));
            }
            else
                upscaledObject["ConnectionDisplayOptions"] = null;
            // The round trip through AirMedia_2_3_0 adds the 2.3.0 members and drops any key this
            // model does not declare.
            AirMedia_2_3_0 newerAppicationJsonModel = JsonConvert.DeserializeObject<AirMedia_2_3_0>(upscaledObject.ToString());
            return JObject.Parse(JsonConvert.SerializeObject(newerAppicationJsonModel));
        }


        /// <summary>
        /// From 2.3.0 up, the document is reshaped here and base Downscale is never called. Missing
        /// or empty versions always defer to the base.
        /// </summary>
        public override JObject Downscale(JObject originalObject)
        {
            string version = (string)originalObject.SelectToken("Version");
            if (!string.IsNullOrEmpty(version))
            {
                if (version.Compare(CurrentVersion) >= 0)
                {
                    AirMedia_2_3_0 lastAppicationJsonModel = JsonConvert.DeserializeObject<AirMedia_2_3_0>(originalObject.ToString());
                    return JObject.FromObject(lastAppicationJsonModel);
                }
            }
            return base.Downscale(originalObject);
        }

        // It is necessary to ensure that some nonsensical values are null
        //  to keep the Firmware and Portal from writing the values to the device.
        public override JObject SanitizeDependencies(JObject originalObject)
        {
            // Base rules run first. Any exception is swallowed and the object is returned as it
            // stands. Edits made before the failure remain, because the tokens are changed in
            // place.
            try
            {
                originalObject = base.SanitizeDependencies(originalObject);

                //AirMediaApplicationDownloads Mode Dependency.
                JToken airMediaApps = originalObject.SelectToken("AirMediaApplicationDownloads");
                // A missing key and an explicit JSON null both skip this block. Only the MacOS and
                // Windows entries are checked, and any other entries are left alone.
                if (airMediaApps != null && airMediaApps.Type != JTokenType.Null)
                {
                    JToken mac = airMediaApps.SelectToken("MacOS");
                    JToken windows = airMediaApps.SelectToken("Windows");
                    if (mac != null && mac.Type != JTokenType.Null)
                    {
                        JToken downloadModeValue = mac.SelectToken("DownloadMode");
                        // A RemoteServerUrl without a DownloadMode is cleared. It becomes an
                        // explicit JSON null, and the key is written even if it was absent.
                        if (downloadModeValue == null || downloadModeValue.Type == JTokenType.Null)
                        {
                            // If MacOS holds something other than an object, this write throws.
                            // The catch then ends sanitizing, and Windows is left unchecked.
                            mac["RemoteServerUrl"] = null;
                        }
                        airMediaApps["MacOS"] = mac;
                    }

                    // The same rule applies to Windows, independently of the MacOS result.
                    if (windows != null && windows.Type != JTokenType.Null)
                    {
                        JToken downloadModeValue = windows.SelectToken("DownloadMode");
                        if (downloadModeValue == null || downloadModeValue.Type == JTokenType.Null)
                        {
                            windows["RemoteServerUrl"] = null;
                        }
                        airMediaApps["Windows"] = windows;
                    }
                    originalObject["AirMediaApplicationDownloads"] = airMediaApps;
                }
            }
            catch (Exception)
            { }

            return originalObject;
        }
    }

    /// <summary>
    /// Each custom string matters only alongside its Show flag. AirMedia_2_3_1.SanitizeDependencies
    /// clears WifiSsidCustomString or WifiKeyCustomString when ShowWifiSsid or ShowWifiKey is
    /// unset.
    /// </summary>
    public class ConnectionDisplayOptions230 : ConnectionDisplayOptions203
    {

        /// <summary>
        /// Gets or sets a value whether to show the Wifi SSID in the landing page, if showing the Connection Information.
        /// </summary>

        public bool? ShowWifiSsid { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether we persist the connection information (show the Canvas AM-100-Notifier  page) on boot
        /// </summary>

        public bool? PersistConnectionInfo { get; set; }

        /// <summary>
        /// Gets or sets defines what wifi ssid to show in the Connection Info area, if  WifiSsidMode is "Internal"
        /// Options: Default, Custom (Only available for external device)
        /// </summary>
        public string WifiSsidOptions { get; set; }

        /// <summary>
        /// Gets or sets a custom string, that will be displayed as the WifiSsid 
        /// This field is used when WifiSsidOptions is "Custom" or "WirelessAccessPointCustomString"
        /// </summary>
        public string WifiSsidCustomString { get; set; }

        /// <summary>
        /// Gets or sets a value whether to show the Wifi password in the landing page, if showing the Connection Information and
        /// the wifi password is available from the device.
        /// </summary>
        public bool? ShowWifiKey { get; set; }

        /// <summary>
        /// Gets or sets the Wifi password options.  If Off, it will show "N/A" on the Connection Info area, and What can be shown in the WifiKey spot
        /// in the landing page
        /// Options: Default, Custom (Only available for external device)
        /// </summary>
        public string WifiKeyOptions { get; set; }

        /// <summary>
        /// Gets or sets a value for a custom string that will be displayed as the wifi key in the landing page for Connection Information Area.
        /// This field is used when WifiKeyOptions is "Custom" or "WirelessAccessPointCustomString"
        /// </summary>
        public string WifiKeyCustomString { get; set; }
    }

    /// <summary>
    /// Contains the download settings and enabled status for app download location, lock, etc.
    /// </summary>
    public class AirMediaApplicationDownloads
    {
        /// <summary>
        /// Gets or sets whether to update the Value of RemoteServerURI now
        /// </summary>
        public bool? UpdateNow { get; set; }

        /// <summary>
        /// Gets or sets the Enum for if the download link should be local or Remote (from RemoteServerUri)
        /// </summary>

        public string DownloadMode { get; set; }

        /// <summary>
        /// Gets or sets the Remote Server URL for downloads
        /// </summary>

        public string RemoteServerUrl { get; set; }
    }
}
