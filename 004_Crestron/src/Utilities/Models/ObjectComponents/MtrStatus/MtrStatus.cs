using Crestron.Component.Models;

namespace Crestron.Utilities.Models.ObjectComponents.MtrStatus
{
    /// <summary>
    /// Adds peripheral status strings to the video input and output dictionaries inherited from
    /// MtrStatus_2_1_0, so one record carries both.
    /// </summary>
    public class MtrStatus : MtrStatus_2_1_0
    {
        /// <summary>
        /// Conference Microphone Status
        /// </summary>
        public string ConferenceMicrophoneStatus { get; set; }

        /// <summary>
        /// Conference Speaker Status
        /// </summary>
        public string ConferenceSpeakerStatus { get; set; }

        /// <summary>
        /// Default Speaker Status
        /// </summary>
        public string DefaultSpeakerStatus { get; set; }

        /// <summary>
        /// Camera Status
        /// </summary>
        public string CameraStatus { get; set; }

        /// <summary>
        /// Front of Room Display Status
        /// </summary>
        public string FrontofRoomDisplayStatus { get; set; }

        /// <summary>
        /// Motion Sensor Status
        /// </summary>
        public string MotionSensorStatus { get; set; }

        /// <summary>
        /// Hdmi Ingest Status
        /// </summary>
        public string HdmiIngestStatus { get; set; }

        /// <summary>
        /// Content Camera Status
        /// </summary>
        public string ContentCameraStatus { get; set; }

        /// <summary>
        /// Private, so this field and the base class's CurrentVersion are separate members; neither
        /// replaces the other.
        /// </summary>
        private string CurrentVersion = "2.0.0";
    }

}
