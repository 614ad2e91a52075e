namespace Crestron.Component.Models
{
    /// <summary>
    /// Live room status reported by the device. Most states are strings, so the True/False values
    /// described below arrive as text. Only Mute, MicMute and Volume are typed, and they are
    /// nullable, so an unreported value stays distinct from false or 0.
    /// </summary>
    public class RunTime
    {
        /// <summary>
        /// Describes the current in-call status
        /// </summary>
        public string CallStatus { get; set; }

        /// <summary>
        /// Name of the input that is routed to the video display
        /// </summary>
        public string RoutedInput { get; set; }

        /// <summary>
        /// Flag that indicates whether or not the room is occupied
        /// </summary>
        public string OccupancyStatus { get; set; }

        /// <summary>
        /// Indication of the property of the current connection to the future bluetooth module.
        /// False- No bluetooth connection is currently detected. StandBy <see cref="StandBy"/> state will be enabled after timeout expires.
        /// True - A bluetooth connection is detected and the room is not in StandBy <see cref="StandBy"/> state.
        /// </summary>
        public string BluetoothConnectionStatus { get; set; }

        /// <summary>
        /// Indication of the current connection to the future USB module.
        /// False- No USB connection is currently detected. StandBy <see cref="StandBy"/> state will be enabled after timeout expires.
        /// True - A USB connection is detected and the room is not in StandBy <see cref="StandBy"/> state.
        /// </summary>
        public string UsbConnectionStatus { get; set; }

        /// <summary>
        /// Indication if the fusion server is connected or not
        /// </summary>
        public string FusionStatus { get; set; }

        /// <summary>
        /// Indication of the type of fusion connection established: WiFi or Ethernet.
        /// </summary>
        public string FusionConnectionType { get; set; }

        /// <summary>
        /// Indication if the calendar is connected or not
        /// </summary>
        public string CalendarConnectionStatus { get; set; }

        /// <summary>
        /// Status of the connected display
        /// </summary>
        public string DisplayPowerStatus { get; set; }

        /// <summary>
        /// User mute state. Only applicable to the room audio device.
        /// </summary>
        public bool? Mute { get; set; }

        /// <summary>
        /// The system mic mute. Only applicable to the room audio device.
        /// </summary>
        public bool? MicMute { get; set; }

        /// <summary>
        /// Current automixer fader level. Only applicable to the room audio device.
        /// </summary>
        public int? Volume { get; set; }

        /// <summary>
        /// The current sleep state
        /// </summary>
        public string SleepStatus { get; set; }

        /// <summary>
        /// Skype connection and presence are plain strings, and this model sets no fixed list of
        /// values for them.
        /// </summary>
        public string SkypeConnection { get; set; }
        public string SkypePresence { get; set; }

    }
}
