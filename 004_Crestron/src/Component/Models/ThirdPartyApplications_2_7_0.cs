/*
 * Third-party applications model at 2.7.0, adding CrestronGeneralWeb settings. Downscale keeps
 * documents at 2.7.0 or newer at this type, writing the ad sign mode in legacy form, and delegates
 * older ones. SanitizeDependencies nulls CrestronGeneralWeb unless Mode names it, then calls the
 * 2.6.0 level.
 */
using Crestron.Component.Models.ZoomRoomSettings;
using Crestron.Utilities;
using Crestron.Utilities.VersionComparison;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Crestron.Component.Models
{
    [DatabaseDocument]
    public class ThirdPartyApplications_2_7_0 : ThirdPartyApplications_2_6_0
    {
        #region ThirdPartyApplications_2_7_0
        public CrestronGeneralWeb CrestronGeneralWeb { get; set;}
        #endregion

        #region Version Control

        string CurrentVersion = "2.7.0";
        #endregion

        #region Upscale
        /// <summary>
        /// Not virtual; it copies the document through this type with no version check and no mode
        /// mapping.
        /// </summary>
        public JObject Upscale(JObject originalObject)
        {
            ThirdPartyApplications_2_7_0 response = JsonConvert.DeserializeObject<ThirdPartyApplications_2_7_0>(originalObject.ToString());

            return JObject.FromObject(response);
        }
        #endregion
        
        #region Downscale
        public override JObject Downscale(JObject originalObject)
        {

            string version = (string)originalObject.SelectToken("Version");

            if(!string.IsNullOrEmpty(version) && !(version.Compare(CurrentVersion) < 0))
            {
                // As at 2.6.0 and 2.5.0, TwentyTwoMilesADSign is written back as its legacy value.
                ThirdPartyApplications_2_7_0 response = JsonConvert.DeserializeObject<ThirdPartyApplications_2_7_0>(originalObject.ToString());
                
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

            // Example: Mode "CrestronGeneralWeb" keeps the object, while "MicrosoftTeams" nulls it
            // here and the lower levels then decide about MsTeams.
            if(modeToken == null || modeToken.Type == JTokenType.Null || modeToken.ToString().ToLower() != Crestron.Component.Models.Mode.CrestronGeneralWeb.ToString().ToLower())
            {
                originalObject["CrestronGeneralWeb"] = null;
            }

            // Always called, whatever Mode was, so the MsTeams rules still run.
            originalObject = base.SanitizeDependencies(originalObject);
            return originalObject;
        }
        #endregion
    }
}
