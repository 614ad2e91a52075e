/*
 * Newest third-party applications model (2.10.0), at the top of the ThirdPartyApplications_2_x
 * chain, adding a list of supported modes and WinZrc settings. Downscale keeps documents at 2.10.0
 * or newer at this type and hands older ones to ThirdPartyApplications_2_9_0. SanitizeDependencies
 * nulls WinZrc unless Mode names it, then lets the lower levels clear their own mode-specific
 * parts. Upscale maps the legacy ad sign mode to its current value.
 */
using System.Collections.Generic;
using Crestron.Component.Models.ZoomRoomSettings;
using Crestron.Utilities;
using Crestron.Utilities.VersionComparison;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Crestron.Component.Models
{

    [DatabaseDocument]
    public class ThirdPartyApplications : ThirdPartyApplications_2_9_0
    {
        #region ThirdPartyApplications

        public List<string> ApplicationsModeSupported { get; set;}
        public WinZrc WinZrc { get; set;}

        /// <summary>
        /// Not an override, so it runs only when called through this type; any Version is accepted.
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

        string CurrentVersion = "2.10.0";
        #endregion
        #region Downscale
        public override JObject Downscale(JObject originalObject)
        {

            string version = (string)originalObject.SelectToken("Version");

            if(!string.IsNullOrEmpty(version) && !(version.Compare(CurrentVersion) < 0))
            {
                ThirdPartyApplications response = JsonConvert.DeserializeObject<ThirdPartyApplications>(originalObject.ToString());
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

            // Mode is compared case-insensitively with the enum name, so "winzrc" keeps WinZrc; a
            // missing or null Mode clears it.
            if(modeToken == null || modeToken.Type == JTokenType.Null || modeToken.ToString().ToLower() != Crestron.Component.Models.Mode.WinZrc.ToString().ToLower())
            {
                originalObject["WinZrc"] = null;
                originalObject = base.SanitizeDependencies(originalObject);
            }
            else
            {
                // When Mode is WinZrc and Settings is missing or null, the base levels are not
                // called and the object is returned as is.
                var settings = originalObject.SelectToken("Settings");
                if(settings != null && settings.Type != JTokenType.Null)
                {
                    ZoomRoomSettings.Settings settingsObject = JsonConvert.DeserializeObject<ZoomRoomSettings.Settings>(settings.ToString());
                    settingsObject.SanitizeDependencies(originalObject);
                    originalObject = base.SanitizeDependencies(originalObject);
                    // Settings is replaced with a fresh copy of the token read above, so any
                    // replacement of Settings made by the base is not kept.
                    originalObject["Settings"] = JObject.Parse(JsonConvert.SerializeObject(settings));
                }
            }
            return originalObject;
        }
        #endregion
    }
}
