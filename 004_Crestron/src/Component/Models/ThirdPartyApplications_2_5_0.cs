/*
 * Third-party applications model at 2.5.0, adding MsTeams_2_5_0 settings. Downscale keeps
 * documents at 2.5.0 or newer at this type, writing the ad sign mode back in its legacy form, and
 * passes older ones to the base. SanitizeDependencies drops MsTeams unless Mode is MicrosoftTeams,
 * lets a remaining MsTeams sanitize itself, then continues with the base.
 */
using Crestron.Component.Models.ZoomRoomSettings;
using Crestron.Utilities;
using Crestron.Utilities.VersionComparison;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Crestron.Component.Models
{
    [DatabaseDocument]
    public class ThirdPartyApplications_2_5_0 : ThirdPartyApplications_2_2_6
    {
        /// <summary>
        /// Hidden in ThirdPartyApplications_2_6_0 by a MsTeams property of type MsTeams.
        /// </summary>
        public MsTeams_2_5_0 MsTeams { get; set;}

        #region Version Control

        string CurrentVersion = "2.5.0";
        #endregion
        #region Downscale
        public override JObject Downscale(JObject originalObject)
        {

            string version = (string)originalObject.SelectToken("Version");

            // Example: when this level is called directly with Version "2.7.0", ranked at or above
            // "2.5.0", the document is rebuilt as this type, so properties added at later levels
            // are not part of the result.
            if(!string.IsNullOrEmpty(version) && !(version.Compare(CurrentVersion) < 0))
            {
                ThirdPartyApplications_2_5_0 response = JsonConvert.DeserializeObject<ThirdPartyApplications_2_5_0>(originalObject.ToString());
                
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

            if(modeToken == null || modeToken.Type == JTokenType.Null || modeToken.ToString().ToLower() != Crestron.Component.Models.Mode.MicrosoftTeams.ToString().ToLower())
            {
                originalObject["MsTeams"] = null;
            }

            // Sanitize MSTeams object if present, if not present, there will be no harm done
            var msTeamsToken = originalObject.SelectToken("MsTeams");
            if(msTeamsToken != null && msTeamsToken.Type != JTokenType.Null)
            {
                var msTeams = JsonConvert.DeserializeObject<MsTeams_2_5_0>(msTeamsToken.ToString());
                // The typed copy only supplies the method; the sanitized JObject, built from the
                // token, replaces MsTeams.
                var msTeamsSanitized = msTeams.SanitizeDependencies(JObject.FromObject(msTeamsToken));
                originalObject["MsTeams"] = msTeamsSanitized;
            }

            // Runs after the MsTeams handling, whatever Mode was.
            return base.SanitizeDependencies(originalObject);
        }
        #endregion
    }
                
}
