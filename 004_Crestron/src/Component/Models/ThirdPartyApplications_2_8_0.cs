/*
 * Third-party applications model at 2.8.0, adding KardhamDigitalBuilding and PepperDashConnect
 * settings. Downscale rebuilds documents at 2.8.0 or newer as this type, without mode mapping, and
 * defers older ones. SanitizeDependencies nulls each of the two sub-objects whose mode is not
 * selected, then runs the 2.7.0 level. Upscale converts the legacy ad sign mode to the current
 * one.
 */
using Crestron.Component.Models.ZoomRoomSettings;
using Crestron.Utilities;
using Crestron.Utilities.VersionComparison;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Crestron.Component.Models
{
    [DatabaseDocument]
    public class ThirdPartyApplications_2_8_0 : ThirdPartyApplications_2_7_0
    {
        #region ThirdPartyApplications_2_8_0

        public KardhamDigitalBuilding KardhamDigitalBuilding { get; set;}
        public PepperDashConnect PepperDashConnect { get; set;}

        /// <summary>
        /// Deserializes into the newest type, ThirdPartyApplications, not into this one, so every
        /// newer property in the JSON is kept.
        /// </summary>
        public JObject Upscale(JObject originalObject)
        {
            ThirdPartyApplications temp = JsonConvert.DeserializeObject<ThirdPartyApplications>(originalObject.ToString());

            // Example: a stored TwentyTwoMilesADSignLegacy mode comes back as
            // TwentyTwoMilesADSign; the Downscale steps from 2.5.0 to 2.7.0 do the reverse.
            if(temp.Mode == Crestron.Component.Models.Mode.TwentyTwoMilesADSignLegacy)
            {
                temp.Mode = Crestron.Component.Models.Mode.TwentyTwoMilesADSign;
            }

            return JObject.FromObject(temp);
        }
        #endregion
        
        
        #region Version Control

        string CurrentVersion = "2.8.0";
        #endregion
        #region Downscale
        public override JObject Downscale(JObject originalObject)
        {

            string version = (string)originalObject.SelectToken("Version");

            if(!string.IsNullOrEmpty(version) && !(version.Compare(CurrentVersion) < 0))
            {
                // Deserialized as this level's type, so newer fields such as WinZrc are dropped.
                ThirdPartyApplications_2_8_0 response = JsonConvert.DeserializeObject<ThirdPartyApplications_2_8_0>(originalObject.ToString());
                return JObject.FromObject(response);
            }
            else
            {
                return base.Downscale(originalObject);
            }
        }
        #endregion
        
        #region SanitizeDependencies
        public override JObject SanitizeDependencies(JObject originalObject)
        {
            var modeToken = originalObject.SelectToken("Mode");

            // At most one of the two objects survives, since Mode holds a single value; a null
            // Mode clears both.
            if(modeToken == null || modeToken.Type == JTokenType.Null || modeToken.ToString().ToLower() != Crestron.Component.Models.Mode.KardhamDigitalBuilding.ToString().ToLower())
            {
                originalObject["KardhamDigitalBuilding"] = null;
            }
            
            if(modeToken == null || modeToken.Type == JTokenType.Null || modeToken.ToString().ToLower() != Crestron.Component.Models.Mode.PepperDashConnect.ToString().ToLower())
            {
                originalObject["PepperDashConnect"] = null;
            }

            // The lower levels then null MsTeams and CrestronGeneralWeb in the same way.
            originalObject = base.SanitizeDependencies(originalObject);
            return originalObject;
        }
        #endregion
    }
}
