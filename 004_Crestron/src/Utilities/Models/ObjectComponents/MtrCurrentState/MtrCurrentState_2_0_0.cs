using Crestron.Component.Models;
using Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.CoordinatedMeetings;
using Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Devices;
using Newtonsoft.Json.Converters;
using System;

namespace Crestron.Utilities.Models.ObjectComponents.MtrCurrentState
{
    /// <summary>
    /// Devices.Devices is qualified because, inside this namespace, the bare name Devices resolves
    /// to the Devices namespace, not the class. The derived MtrCurrentState declares Status and
    /// Settings again with newer types. Those declarations hide these rather than override them, so
    /// both pairs exist on one object and can hold different values.
    /// </summary>
    [DatabaseDocument]
    public class MtrCurrentState_2_0_0 : DevicePropertyDocument
    {
        /// <summary>
        /// Status
        /// </summary>
        public Status_2_0_0 Status { get; set; }

        /// <summary>
        /// Settings
        /// </summary>
        public Settings_2_0_0 Settings { get; set; }

        /// <summary>
        /// SystemInfo object
        /// </summary>
        public SystemInfo SystemInfo { get; set; }

        /// <summary>
        /// Devices object
        /// </summary>
        public Devices.Devices Devices { get; set; }

        /// <summary>
        /// Private fields are not shared with derived classes, so MtrCurrentState keeps its own
        /// CurrentVersion alongside this one.
        /// </summary>
        private string CurrentVersion = "2.0.0";
    }

    /// <summary>
    /// Settings
    /// </summary>
    public class Settings : Settings_2_0_0
    {
        /// <summary>
        /// SfbMeetings enabled flag
        /// </summary>
        public bool? SfbMeetingsEnabled { get; set; }

        /// <summary>
        /// Zoom Meetings Enabled flag
        /// </summary>
        public bool? ZoomMeetingsEnabled { get; set; }

        /// <summary>
        /// AllowRoomRemoteEnabled enabled flag object
        /// </summary>
        public bool? AllowRoomRemoteEnabled { get; set; }

        /// <summary>
        /// Disable Teams audio sharing enabled flag object
        /// </summary>

        public bool? DisableTeamsAudioSharing { get; set; }

        /// <summary>
        /// Cortana Wake Word SettingEnabled enabled flag object
        /// </summary>

        public bool? CortanaWakeWordSettingEnabled { get; set; }

        /// <summary>
        /// DisableSafelinkSupport enabled flag object
        /// </summary>
        public bool? DisableSafelinkSupport { get; set; }

        /// <summary>
        /// Enable Sfb Sign In Error enabled flag object
        /// </summary>
        public bool? EnableSfbSignInError { get; set; }

        /// <summary>
        /// Enable Room Capacity Notification enabled flag object
        /// </summary>
        public bool? EnableRoomCapacityNotification { get; set; }

        /// <summary>
        /// Front Row Enabled flag object
        /// </summary>
        public bool? FrontRowEnabled { get; set; }

        /// <summary>
        /// Default ForR Experience object
        /// </summary>
        public ushort? DefaultFoRExperience { get; set; }

        /// <summary>
        /// NoiseSuppressionDefault object
        /// </summary>
        public ushort? NoiseSuppressionDefault { get; set; }

        /// <summary>
        /// EnablePublicPreview object
        /// </summary>
        public bool? EnablePublicPreview { get; set; }

        /// <summary>
        /// RoomCameraId
        /// </summary>
        public String RoomCameraId { get; set; }

        /// <summary>
        /// Settings declares only the members added over Settings_2_0_0 and inherits the rest.
        /// Declaring an inherited name again here would hide the base member rather than replace
        /// it. DefaultFoRExperience and NoiseSuppressionDefault are ushort, so they cannot hold
        /// negative values.
        /// </summary>
        private string CurrentVersion = "2.0.1";
    }

    /// <summary>
    /// Settings_2_0_0
    /// </summary>
    public class Settings_2_0_0 : DevicePropertyDocument
    {
        /// <summary>
        /// Teams Meetings Enabled flag
        /// </summary>
        public bool? TeamsMeetingsEnabled { get; set; }

        /// <summary>
        /// Is Teams Default Client object
        /// </summary>
        public bool? IsTeamsDefaultClient { get; set; }

        /// <summary>
        /// Webex Meetings Enabled flag
        /// </summary>
        public bool? WebexMeetingsEnabled { get; set; }

        /// <summary>
        /// Guest join settings
        /// </summary>
        public bool? UseThirdPartyMeetingGuestInfo { get; set; }

        /// <summary>
        /// Name of the 3rd Party meeting guest
        /// </summary>
        public string ThirdPartyMeetingGuestName { get; set; }

        /// <summary>
        /// Email of the 3rd Party meeting guest
        /// </summary>
        public string ThirdPartyMeetingEmail { get; set; }

        /// <summary>
        /// ModernAuthExchangeEnabled flag object
        /// </summary>
        public bool? ModernAuthExchangeEnabled { get; set; }

        /// <summary>
        /// Audio Capture Communications Device object
        /// </summary>
        public string AudioCaptureCommunicationsDevice { get; set; }

        /// <summary>
        /// Audio Render Communications Device object
        /// </summary>
        public string AudioRenderCommunicationsDevice { get; set; }

        /// <summary>
        /// Audio Render Default Device object
        /// </summary>
        public string AudioRenderDefaultDevice { get; set; }

        /// <summary>
        /// Audio Render Communication DeviceVolume object
        /// </summary>
        public int? AudioRenderCommunicationDeviceVolume { get; set; }

        /// <summary>
        /// Audio Render Default DeviceVolume object
        /// </summary>
        public int? AudioRenderDefaultDeviceVolume { get; set; }

        /// <summary>
        /// Auto ScreenShare object
        /// </summary>
        public bool? AutoScreenShare { get; set; }

        /// <summary>
        /// Auto Exit Meeting Enabled flag object
        /// </summary>
        public bool? AutoExitMeetingEnabled { get; set; }

        /// <summary>
        /// Hide Meeting Names object
        /// </summary>
        public bool? HideMeetingNames { get; set; }

        /// <summary>
        /// Bluetooth Advertisement Enabled flag
        /// </summary>
        public bool? BluetoothAdvertisementEnabled { get; set; }

        /// <summary>
        /// NoOf FrontOfRoomDisplays object
        /// </summary>
        public int? NoOfFrontOfRoomDisplays { get; set; }

        /// <summary>
        /// DisplayOrder number
        /// </summary>
        public int? DisplayOrder { get; set; }

        /// <summary>
        /// Duplicate Ingest Default object
        /// </summary>
        public bool? DuplicateIngestDefault { get; set; }

        /// <summary>
        /// Content Camera ID object
        /// </summary>
        public string ContentCameraId { get; set; }


        /// <summary>
        /// Content Camera Enhancement Enabled flag object
        /// </summary>
        public bool? ContentCameraEnhancementEnabled { get; set; }

        ///<summary>
        /// Is Content Camera Inverted flag
        /// </summary>
        public bool? ContentCameraInverted { get; set; }

        /// <summary>
        /// Allow Send Logs flag 
        /// </summary>
        public bool? AllowSendLogs { get; set; }

        /// <summary>
        /// Theme object
        /// </summary>
        public string Theme { get; set; }

        /// <summary>
        /// Auto Accept enabled flag object
        /// </summary>
        public bool? ByomAutoAcceptEnabled { get; set; }

        /// <summary>
        /// DisableTacCommunication enabled flag object
        /// </summary>
        public bool? DisableTacCommunication { get; set; }

        /// <summary>
        /// CoordinatedMeetings object
        /// </summary>
        public CoordinatedMeetings.CoordinatedMeetings CoordinatedMeetings { get; set; }

        /// <summary>
        /// CoordinatedMeetings is qualified because the bare name resolves to the
        /// CoordinatedMeetings namespace. Its Settings type belongs to that namespace and is
        /// unrelated to the Settings class in this file. The volume fields are int with no range
        /// check, and DisplayOrder is not checked against NoOfFrontOfRoomDisplays.
        /// </summary>
        private string CurrentVersion = "2.0.0";
    }

    /// <summary>
    /// Status 
    /// </summary>
    public class Status : Status_2_0_0
    {
        /// <summary>
        /// TeamsRing object
        /// </summary>
        public string TeamsRing { get; set; }

        /// <summary>
        /// Status adds only TeamsRing; all other members come from Status_2_0_0.
        /// </summary>
        private string CurrentVersion = "2.0.1";
    }

    /// <summary>
    /// Status_2_0_0
    /// </summary>
    public class Status_2_0_0 : DevicePropertyDocument
    {
        /// <summary>
        /// Exchange Signed in flag
        /// </summary>
        public bool? ExchangeSignedIn { get; set; }

        /// <summary>
        /// SfbSignedIn flag
        /// </summary>
        public bool? SfbSignedIn { get; set; }

        /// <summary>
        /// TeamsSignedIn flag object
        /// </summary>
        public bool? TeamsSignedIn { get; set; }

        /// <summary>
        /// AppState object
        /// </summary>
        public string AppState { get; set; }

        /// <summary>
        /// Teams Version State object
        /// </summary>
        public string TeamsVersionState { get; set; }

        /// <summary>
        /// The sign-in flags are nullable, so null means not reported, which is distinct from
        /// false.
        /// </summary>
        private string CurrentVersion = "2.0.0";
    }

    /// <summary>
    /// SystemInfo object
    /// </summary>
    public class SystemInfo
    {
        /// <summary>
        /// Device ID object
        /// </summary>
        public string DeviceId { get; set; }

        /// <summary>
        /// App version object
        /// </summary>
        public string AppVersion { get; set; }

        /// <summary>
        /// CPU model
        /// </summary>
        public string CpuModel { get; set; }
    }
}
