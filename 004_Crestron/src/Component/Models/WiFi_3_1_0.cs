/*
 * Wi-Fi settings model at 3.1.0, adding the EAP method, identities, certificates and phase 2
 * authentication to WiFi_3_0_0. Upscale returns documents already at 3.1.0 or newer untouched;
 * otherwise it upscales through the base, rebuilds the result as this type and may reassign keys.
 * Downscale rebuilds documents at 3.1.0 or newer as this type and defers older ones.
 */
using Crestron.Utilities;
using Crestron.Utilities.Models;
using Crestron.Utilities.Models.ObjectComponents.WiFi;
using Crestron.Utilities.VersionComparison;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Crestron.Component.Models
{
    ///  <summary>
    ///  Model for device property Wi-FisConfig
    ///  </summary>
    [DatabaseDocument]
    public class WiFi_3_1_0 : WiFi_3_0_0
    {
        #region WiFi_3_1_0

        public string EAPMethod { get; set; }
        public string Identity { get; set; }
        public string AnonymousIdentity { get; set; }
        public string CACertificate { get; set; }
        public string UserCertificate { get; set; }
        public string Phase2Authentication { get; set; }

        #endregion
        
        #region Upscale
        public override JObject Upscale(JObject originalObject)
        {
            var version = (string)originalObject.SelectToken("Version");

            // Tests only for null, whereas Downscale also treats an empty Version as old.
            if(version != null && !(version.Compare(CurrentVersion) < 0))
            {
                return originalObject;
            }
            // The result of the base upscale is deserialized into this type, so the EAP fields
            // come only from what that output contains.
            WiFi_3_1_0 temp = JsonConvert.DeserializeObject<WiFi_3_1_0>(base.Upscale(originalObject).ToString());
            
            if (version.Compare(CurrentVersion) == 0) 
            {   
                // reassaign wifiSettings Objects for weptKeys
                temp.AssigningKeys();
            }

             return JObject.Parse(JsonConvert.SerializeObject(temp));
         }
        #endregion

        #region Downscale
        public override JObject Downscale(JObject originalObject)
        {

            string version = (string)originalObject.SelectToken("Version");

            if(!string.IsNullOrEmpty(version) && !(version.Compare(CurrentVersion) < 0))
            {
                WiFi_3_1_0 response = JsonConvert.DeserializeObject<WiFi_3_1_0>(originalObject.ToString());
                return JObject.FromObject(response);
            }
            else
            {
                return base.Downscale(originalObject);
            }         
        }
        #endregion
        
        #region Version Control

        /// <summary>
        /// Private to this class; WiFi compares against its own "3.2.0".
        /// </summary>
        string CurrentVersion = "3.1.0";
        #endregion
    }
}
