using System;
using Crestron.Utilities;
using Crestron.Utilities.VersionComparison;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Microsoft.Azure.Documents;

namespace Crestron.Component.Models
{
    /// <summary>
    /// A contains control points that are called on a device with at least one wifi interface
    /// </summary>
    [DatabaseDocument]
    public class WiFi_3_0_0 : WiFi_2_0_0
    {
        /// <summary>
        /// Compared against the incoming Version in both Upscale and Downscale of this class.
        /// </summary>
        string CurrentVersion = "3.0.0";

        /// <summary>
        /// When active(and isEnabled), the device will scan for locally available APs 
        /// </summary>
        public bool? ScanAccessPoints { get; set; }

        /// <summary>
        /// It knowns as e.g. Preferred WIFI SSID and Preferred WIFI Password, for an use case wheen connection with available wifi ssid has issue, DUT will connect with preferred wifi ssid. 
        /// </summary>
        public string PreferredAccessPoint { get; set; }

        /// <summary>
        /// This property use to check active access point.
        /// </summary>
        public string ActiveAccessPoint { get; set; }

        /// <summary>
        /// Added to maintain the keys list
        /// </summary>
        public List<string> AccessPointsCurrentKeyList { get; set; }

        /// <summary>
        /// Collection of known/manually added access points
        /// </summary>
        public GenericDictionary<string, AccessPoints> AccessPoints { get; set; }

        /// <summary>
        /// Collection of discovered access Wifi.
        /// </summary>
        public GenericDictionary<string, DiscoveredAccessPoints> DiscoveredAccessPoints { get; set; }

        /// <summary>
        /// upscale a payload
        /// </summary>
        /// <param name="originalObject"></param>
        /// <returns></returns>
        public override JObject Upscale(JObject originalObject)
        {
            var orignalVersion = (string)originalObject.SelectToken("Version");

            // A document already at 3.0.0 or newer is returned as the same instance, so
            // CloudReferenceWifiSsid is not refreshed on that path; a null Version always
            // upgrades.
            if (orignalVersion != null && CompareVersionsExtension.Compare(orignalVersion, CurrentVersion) >= 0)
                return originalObject;
            else
            {
                // Older documents pass through the 2.0.0 round trip first, then gain the 3.0.0
                // members as nulls.
                var bruteObj = base.Upscale(originalObject);
                var v2Obj = JsonConvert.DeserializeObject<WiFi_3_0_0>(bruteObj.ToString());
                // Copies each AccessPoints key into its CloudReferenceWifiSsid, e.g. key "Office"
                // gives CloudReferenceWifiSsid "Office".
                var assignedIdsObj = v2Obj.AssigningKeys();

                return JObject.FromObject(assignedIdsObj);
            }
        }

        /// <summary>
        /// downscale a payload 
        /// </summary>
        /// <param name="originalObject"></param>
        /// <returns></returns>
        public override JObject Downscale(JObject originalObject)
        {
            var orignalVersion = (string)originalObject.SelectToken("Version");

            // A null or empty Version, or one below 3.0.0, falls back to the 2.0.0 shape.
            if (!string.IsNullOrEmpty(orignalVersion) && CompareVersionsExtension.Compare(orignalVersion, CurrentVersion) >= 0)
            {
                var v3Obj = JsonConvert.DeserializeObject<WiFi_3_0_0>(originalObject.ToString());

                return JObject.FromObject(v3Obj);
            }
            return base.Downscale(originalObject);
        }


    }

    /// <summary>
    /// A known/manually added access point
    /// </summary>
    public class AccessPoints : GenericDictionaryEntry
    {
        /// <summary>
        /// SSID of the access point, taken from its key
        /// </summary>
        [DeviceReadonly]
        public string CloudReferenceWifiSsid { get; set; }

        /// <summary>
        /// Password of the access point
        /// </summary>
        [Encrypt]
        public string WirelessNetworkPassword { get; set; }

        /// <summary>
        /// WEP, WPA, WPA2 etc
        /// </summary>
        public string EncryptionType { get; set; }
    }

    /// <summary>
    /// A discovered access point
    /// </summary>
    public class DiscoveredAccessPoints : GenericDictionaryEntry
    {
        /// <summary>
        /// WEP, WPA, WPA2 etc
        /// </summary>
        public string EncryptionType { get; set; }
    }

    internal static class WifiExtensions
    {
        /// <summary>
        /// Mutates and returns the same instance; a null AccessPoints stays null and an empty one
        /// is unchanged.
        /// </summary>
        public static WiFi_3_0_0 AssigningKeys(this WiFi_3_0_0 wifi)
        {
            if (wifi.AccessPoints != null)
            {
                // Any CloudReferenceWifiSsid already present is overwritten by the key.
                foreach (var accessPoint in wifi.AccessPoints)
                    accessPoint.Value.CloudReferenceWifiSsid = accessPoint.Key;
            }

            return wifi;
        }
    }
}
