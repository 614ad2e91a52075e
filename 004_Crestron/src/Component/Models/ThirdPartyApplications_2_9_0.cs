/*
 * Third-party applications model at 2.9.0, adding Korbyt and DoorTablet settings. It follows the
 * 2.8.0 pattern: Downscale rebuilds documents at 2.9.0 or newer as this type and defers older
 * ones; SanitizeDependencies nulls Korbyt and DoorTablet unless Mode selects them, then calls the
 * 2.8.0 level; Upscale maps the legacy ad sign mode.
 */
using Crestron.Component.Models.ZoomRoomSettings;
using Crestron.Utilities;
using Crestron.Utilities.VersionComparison;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Crestron.Component.Models
{
    [DatabaseDocument]
    public class ThirdPartyApplications_2_9_0 : ThirdPartyApplications_2_8_0
    {
        #region ThirdPartyApplications_2_9_0

        public Korbyt Korbyt { get; set;}
        public DoorTablet DoorTablet { get; set;}
        /// <summary>
        /// Same body as in the 2.8.0 and ThirdPartyApplications versions: whichever of these three
        /// is called, the result has the full newest shape.
        /// </summary>
        public JObject Upscale(JObject originalObject)
        {
            ThirdPartyApplications temp = JsonConvert.DeserializeObject<ThirdPartyApplications>(originalObject.ToString());

            if(temp.Mode == Crestron.Component.Models.Mode.TwentyTwoMilesADSignLegacy)
            {
                temp.Mode = Crestron.Component.Models.Mode.TwentyTwoMilesADSign;
            }

            return JObject.FromObject(temp);
        }
        #endregion
        
        
        #region Version Control

        string CurrentVersion = "2.9.0";
      
        #endregion

        #region Downscale
        public override JObject Downscale(JObject originalObject)
        {

            // No mode mapping happens here, unlike at the 2.5.0 to 2.7.0 levels that an older
            // document may fall through to.
            string version = (string)originalObject.SelectToken("Version");

            if(!string.IsNullOrEmpty(version) && !(version.Compare(CurrentVersion) < 0))
            {
                // Rebuilt through this level's type, so only properties declared up to it
                // survive.
                ThirdPartyApplications_2_9_0 response = JsonConvert.DeserializeObject<ThirdPartyApplications_2_9_0>(originalObject.ToString());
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

            // A Mode of "Korbyt" in any letter case keeps Korbyt, and the next check then nulls
            // DoorTablet.
            if(modeToken == null || modeToken.Type == JTokenType.Null || modeToken.ToString().ToLower() != Crestron.Component.Models.Mode.Korbyt.ToString().ToLower())
            {
                originalObject["Korbyt"] = null;
            }

            if(modeToken == null || modeToken.Type == JTokenType.Null || modeToken.ToString().ToLower() != Crestron.Component.Models.Mode.DoorTablet.ToString().ToLower())
            {
                originalObject["DoorTablet"] = null;
            }

            // Returns what the chain of levels below produced.
            originalObject = base.SanitizeDependencies(originalObject);
            return originalObject;
        }
        #endregion
    }
}
