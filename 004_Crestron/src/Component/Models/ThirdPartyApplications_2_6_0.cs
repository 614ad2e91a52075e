/*
 * Third-party applications model at 2.6.0, redeclaring MsTeams with type MsTeams in place of
 * MsTeams_2_5_0. Its Downscale and SanitizeDependencies repeat the 2.5.0 logic with the newer
 * type: documents at 2.6.0 or newer are rebuilt here with the legacy ad sign mode, and older ones
 * go to ThirdPartyApplications_2_5_0.
 */
using Crestron.Component.Models.ZoomRoomSettings;
using Crestron.Utilities;
using Crestron.Utilities.VersionComparison;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Crestron.Component.Models
{
    [DatabaseDocument]
    public class ThirdPartyApplications_2_6_0 : ThirdPartyApplications_2_5_0
    {
        #region ThirdPartyApplications_2_6_0
        /// <summary>
        /// Hides the base MsTeams property of the same name; code working through this type sees
        /// the MsTeams type.
        /// </summary>
        public MsTeams MsTeams { get; set;}
        #endregion
        
        #region Version Control

        string CurrentVersion = "2.6.0";
        #endregion
        
        #region Downscale
        public override JObject Downscale(JObject originalObject)
        {

            string version = (string)originalObject.SelectToken("Version");

            // A missing Version, or one ranked below "2.6.0", goes to the 2.5.0 level.
            if(!string.IsNullOrEmpty(version) && !(version.Compare(CurrentVersion) < 0))
            {
                ThirdPartyApplications_2_6_0 response = JsonConvert.DeserializeObject<ThirdPartyApplications_2_6_0>(originalObject.ToString());
                
                if(response.Mode == Crestron.Component.Models.Mode.TwentyTwoMilesADSign)
                {
                    response.Mode = Crestron.Component.Models.Mode.TwentyTwoMilesADSignLegacy;
                }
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

            // When Mode is not MicrosoftTeams, MsTeams is nulled here; the 2.5.0 level then finds
            // it null and skips its own MsTeams sanitizing.
            if(modeToken == null || modeToken.Type == JTokenType.Null || modeToken.ToString().ToLower() != Crestron.Component.Models.Mode.MicrosoftTeams.ToString().ToLower())
            {
                originalObject["MsTeams"] = null;
            }

            // Sanitize MSTeams object if present, if not present, there will be no harm done
            var msTeamsToken = originalObject.SelectToken("MsTeams");
            if(msTeamsToken != null && msTeamsToken.Type != JTokenType.Null)
            {
                var msTeams = JsonConvert.DeserializeObject<MsTeams>(msTeamsToken.ToString());
                var msTeamsSanitized = msTeams.SanitizeDependencies(JObject.FromObject(msTeamsToken));
                originalObject["MsTeams"] = msTeamsSanitized;
            }

            // When Mode is MicrosoftTeams, the base sanitizes MsTeams a second time, as
            // MsTeams_2_5_0.
            return base.SanitizeDependencies(originalObject);
        }
        #endregion
    }
}
