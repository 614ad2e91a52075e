using System;
using Crestron.Component.Models;
using Crestron.Utilities;
using Crestron.Utilities.VersionComparison;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Crestron.Component.Models
{
    /// <summary>
    ///     The data model for the third party applications that is used on the device.
    /// </summary>
    [DatabaseDocument]
    public class ThirdPartyApplications_2_2_6 : ThirdPartyApplications_2_2_5
    {
        private readonly string CurrentVersion = "2.2.6";

        /// <summary>
        ///     <para>
        ///         Preference on for using application automatic update settings.
        ///     </para>
        ///     <para />
        ///     <para>
        ///         Some third party apps will require internet access to automatically check and pull down new updates. It will
        ///         also require a Skype or Google Account to log in Application Brainshark, to be setup in the back end by the
        ///         settings manager account
        ///         This is the auto update preference switch for the room services to auto pull down and apply for them.
        ///     </para>
        ///     <para>
        ///         <see langword="false" /> - The auto update preference is off - Default value
        ///     </para>
        ///     <para>
        ///         <see langword="true" /> - The auto update preference is on
        ///     </para>
        /// </summary>
        public bool? IsApplicationAutoUpdateEnabled { get; set; }

        #region Methods

        /// <summary>
        /// For Version 2.2.6 or later the full shape is kept, but TwentyTwoMilesADSign is rewritten
        /// as TwentyTwoMilesADSignLegacy. Earlier or missing versions go to the base chain.
        /// </summary>
        public override JObject Downscale(JObject originalObject)
        {
            var token = (string) originalObject.SelectToken("Version");
            if (!string.IsNullOrEmpty(token) && token.Compare(CurrentVersion) >= 0)
            {
                var result = JsonConvert.DeserializeObject<ThirdPartyApplications_2_2_6>(originalObject.ToString());
                // Only this one Mode value is remapped. Any other Mode, or none, passes through
                // unchanged.
                if (result.Mode.HasValue && result.Mode == Models.Mode.TwentyTwoMilesADSign) result.Mode = Models.Mode.TwentyTwoMilesADSignLegacy;
                return JObject.FromObject(result);
            }
            return base.Downscale(originalObject);
        }

        /// <summary>
        /// Clearing applies when Mode is missing, null, or any value other than ZoomRoom, compared
        /// as lowercase text. In that case the auto-update flag is always cleared. The ZoomRoom
        /// ultrasonic volume is cleared only when a ZoomRoom section exists and its IsEnabled is
        /// missing, null or "false". The base sanitization always runs afterwards on the result.
        /// </summary>
        public override JObject SanitizeDependencies(JObject originalObject)
        {
            var token = originalObject.SelectToken("Mode");
            if (!(token != null && token.Type != JTokenType.Null) || token.ToString().ToLower() != Models.Mode.ZoomRoom.ToString().ToLower())
            {
                originalObject["IsApplicationAutoUpdateEnabled"] = null;
                var zoomToken = originalObject.SelectToken("ZoomRoom");
                if (zoomToken != null && zoomToken.Type != JTokenType.Null)
                {
                    var token1 = zoomToken.SelectToken("IsEnabled");
                    if (token1 == null || (token1.Type == JTokenType.Null) || token1.ToString().ToLower() == "false")
                        originalObject.SelectToken("ZoomRoom")["UltrasonicVolumePercent"] = null;
                }
            }
            return base.SanitizeDependencies(originalObject);
        }

        #endregion
    }
}
