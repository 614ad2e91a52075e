/*
 * Newest Wi-Fi settings model (3.2.0), adding AirMedia settings on top of WiFi_3_1_0. Upscale
 * always runs the 3.1.0 step first, then rebuilds the result as WiFi, so AirMedia is taken from
 * the JSON that step returns. Downscale follows the same version-gated pattern as the other
 * levels.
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
    public class WiFi : WiFi_3_1_0
    {

        #region WiFi

        // Variables
        ///  <summary >
        ///  Gets or sets airMedia  
        ///  </summary>
        public Crestron.Utilities.Models.ObjectComponents.WiFi.AirMedia.AirMedia AirMedia { get; set; }

        #endregion
        
        #region Upscale
        public override JObject Upscale(JObject originalObject)
        {
         
         string version = (string)originalObject.SelectToken("Version");
            // Example: for Version "3.2.0", if Compare ranks it at or above "3.1.0", the base
            // returns the document unchanged and only the WiFi rebuild applies.
            WiFi temp = JsonConvert.DeserializeObject<WiFi>(base.Upscale(originalObject).ToString());

            if (version.Compare(CurrentVersion) == 0) {
                // reassaign wifiSettings Objects for weptKeys
                temp.AssigningKeys();
            }

            return  JObject.Parse(JsonConvert.SerializeObject(temp));
         }
        #endregion
        
        #region Downscale
        public override JObject Downscale(JObject originalObject)
        {

            string version = (string)originalObject.SelectToken("Version");

            // A missing or empty Version, or one below "3.2.0", goes to WiFi_3_1_0.Downscale.
            if(!string.IsNullOrEmpty(version) && !(version.Compare(CurrentVersion) < 0))
            {
                WiFi response = JsonConvert.DeserializeObject<WiFi>(originalObject.ToString());
                return JObject.FromObject(response);
            }
            else
            {
                return base.Downscale(originalObject);
            }
        }
        #endregion
        
        #region Version Control
        string CurrentVersion = "3.2.0";
        #endregion
    }
}
