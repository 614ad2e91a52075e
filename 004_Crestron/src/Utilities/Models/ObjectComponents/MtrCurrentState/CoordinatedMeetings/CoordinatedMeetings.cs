using System.Collections.Generic;

namespace Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.CoordinatedMeetings
{
    /// <summary>
    /// Audio object
    /// </summary>
    public class Audio
    {
        /// <summary>
        /// Default flag object
        /// </summary>
        public bool? Default { get; set; }

        /// <summary>
        /// Enabled flag object
        /// </summary>
        public bool? Enabled { get; set; }

    }

    /// <summary>
    /// Coordinated Meetings object
    /// </summary>
    public class CoordinatedMeetings
    {
        /// <summary>
        /// Default flag object
        /// </summary>
        public bool? Default { get; set; }

        /// <summary>
        /// TrustedAccounts object list
        /// </summary>
        public List<string> TrustedAccounts { get; set; }

        /// <summary>
        /// Settings object
        /// </summary>
        public Settings Settings { get; set; }
    }

    /// <summary>
    /// Settings object
    /// </summary>
    public class Settings
    {
        /// <summary>
        /// Audio object
        /// </summary>
        public Audio Audio { get; set; }

        /// <summary>
        /// Video object
        /// </summary>
        public Video Video { get; set; }

        /// <summary>
        /// Whiteboard object
        /// </summary>
        public Whiteboard Whiteboard { get; set; }
    }

    /// <summary>
    /// Video object
    /// </summary>

    public class Video
    {
        /// <summary>
        /// Default flag object
        /// </summary>
        public bool? Default { get; set; }

        /// <summary>
        /// Enabled flag object
        /// </summary>
        public bool? Enabled { get; set; }
    }

    /// <summary>
    ///  Whiteboard object
    /// </summary>
    public class Whiteboard
    {
        /// <summary>
        /// Default flag object
        /// </summary>
        public bool? Default { get; set; }

        /// <summary>
        /// Enabled flag object
        /// </summary>
        public bool? Enabled { get; set; }

    }
}
