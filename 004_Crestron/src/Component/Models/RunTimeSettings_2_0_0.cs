using Crestron.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Crestron.Component.Models
{
    /// <summary>
    /// Root of the runtime settings chain. Later versions override Upscale, Downscale and
    /// SanitizeDependencies and call back down to this class.
    /// </summary>
    public class RunTimeSettings_2_0_0
    {
        private string CurrentVersion = "2.0.0";

        /// <summary>
        /// Hide the display of the meeting subject on the touch panel
        /// </summary>
        public bool? HideMeetingSubject { get; set; }

        /// <summary>
        /// Hide the meeting organizer on the touch panel
        /// </summary>
        public bool? HideMeetingOrganizer { get; set; }

        /// <summary>
        /// The system shall display to touch screen a call notification pop up whenever a call is disconnected
        /// </summary>
        public bool? EnableCallNotification { get; set; }

        /// <summary>
        /// Hide the wired cable connection graphic for users
        /// False - The graphic display hiding is controlled by other settings
        /// True - The graphic display is not able to be displayed to the customer, all other display gets overridden.
        /// </summary>
        public bool? HideWiredCableConnection { get; set; }

        /// <summary>
        /// Cable connection graphic for users
        /// </summary>
        [CaseSensitive]
        public string CableConnectionDetails { get; set; }

        /// <summary>
        /// The number of minutes the system shall display next meeting information prior to the meeting start time
        /// </summary>
        public int? NextMeetingInformationMinutesBeforeMeetingStart { get; set; }

        /// <summary>
        /// The time before the next meeting starts that the system will broadcast time remaining on the touch screen
        /// </summary>
        public int? TimeRemainingMessageStartsMinutes { get; set; }

        /// <summary>
        /// The amount of time the system will broadcast to the touch screen asking users to leave because there is a meeting occurring.
        /// </summary>
        public int? TimeRemainingMessageDurationSeconds { get; set; }

        /// <summary>
        /// Emergency broadcast timeout
        /// </summary>
        public int? EmergencyBroadcastTimeoutMinutes { get; set; }

        /// <summary>
        /// Non emergency broadcast timeout
        /// </summary>
        public int? NonEmergencyBroadcastTimeoutMinutes { get; set; }

        /// <summary>
        /// Call notification timeout
        /// </summary>
        public int? CallNotificationTimeoutSeconds { get; set; }

        /// <summary>
        /// The properties in a <see cref="Logo"/>.
        /// </summary>
        public Logo Logo { get; set; }

        /// <summary>
        /// The properties in a <see cref="Background200"/>.
        /// </summary>
        public Background200 Backgrounds { get; set; }

        #region Methods

        /// <summary>
        /// Round-trips the JSON through this type, so any property not declared for 2.0.0 is
        /// dropped. The settingsVersion argument is not used at this level.
        /// </summary>
        public virtual JObject Upscale(JObject originalObject, string settingsVersion)
        {
            var result = JsonConvert.DeserializeObject<RunTimeSettings_2_0_0>(originalObject.ToString());
            return JObject.FromObject(result);
        }

        /// <summary>
        /// Same round-trip as Upscale. This 2.0.0-only shape is the floor that every downscale
        /// chain reaches.
        /// </summary>
        public virtual JObject Downscale(JObject originalObject, string runtimeVersion)
        {
            var result = JsonConvert.DeserializeObject<RunTimeSettings_2_0_0>(originalObject.ToString());
            return JObject.FromObject(result);
        }

        /// <summary>
        /// Clears values whose controlling switch is off. Logo and Backgrounds apply their own
        /// rules, and a null section is skipped.
        /// </summary>
        public virtual void SanitizeDependencies()
        {
            if (Logo != null)
                Logo.SanitizeDependencies();

            if (Backgrounds != null)
                Backgrounds.SanitizeDependencies();

            // A null EnableCallNotification counts as off. The timeout therefore survives only
            // while notifications are explicitly true.
            if(EnableCallNotification == null || !EnableCallNotification.Value)
            {
                CallNotificationTimeoutSeconds = null;
            }
        }

        #endregion Methods
    }
}
