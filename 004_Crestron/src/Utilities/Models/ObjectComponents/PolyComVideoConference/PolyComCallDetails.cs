/*
 * Plain containers for a video conferencing endpoint's state and settings: current call details,
 * auto-answer modes for point-to-point and multipoint calls, microphone mute, SIP address and
 * status, and video source, layout and self-view. The types are linked only by composition:
 * PolyComCallSettings holds the two auto-answer objects and PolyComVideo holds PolyComSelfView.
 */
namespace Crestron.Utilities.Models.ObjectComponents.PolyComVideoConference
{
    public class PolyComCallDetails
    {
        public bool? IsActive { get; set; }

        public string ConnectedNumber { get; set; }

        public string ConnectedDisplayName { get; set; }

        public string Status { get; set; }

        public string Type { get; set; }

        public bool? IsOnHold { get; set; }
    }

    public class PolyComCallSettings
    {

        public PolyComPointToPointObject PointToPoint { get; set; }

        public PolyComMultiPointObject MultiPoint { get; set; }

        public string EncryptionMode { get; set; }
    }

    public class PolyComPointToPointObject
    {

        public string AutoAnswerMode { get; set; }
    }

    public class PolyComMultiPointObject
    {

        public string AutoAnswerMode { get; set; }
    }

    public class PolyComMicrophones
    {
        public bool? IsMicrophoneMuted { get; set; }
    }

    public class PolyComSelfView
    {

        public bool? IsEnabled { get; set; }
    }

    public class PolyComSip
    {
        public string Uri { get; set; }
        public string Status { get; set; }
    }

    public class PolyComVideo
    {
        /// <summary>
        /// MainVideoSource is a nullable int, so the source is held as a number rather than a name.
        /// </summary>
        public int? MainVideoSource { get; set; }

        public string PictureLayout { get; set; }

        public PolyComSelfView SelfView { get; set; }
    }
}
