using System.Collections.Generic;

namespace Crestron.Component.Models
{
    /// <summary>
    /// Represents the document type for Display VirtualButtons in Scren Saver.
    /// </summary>
    public class VirtualButtons
    {
        /// <summary>
        /// Represents the closest edge to show the virtual buttons.
        /// </summary>
        public string DisplayEdge { get; set; }

        /// <summary>
        /// Represents the auto hide timeout delay to hide the show the virtual buttons.
        /// </summary>
        public int? AutoHideTimeOutSeconds { get; set; }

        /// <summary>
        /// Represents when to show the virtual buttons.
        /// </summary>
        public bool? IsShowOnWakeEnabled { get; set; }

        /// <summary>
        ///Represents when to show the virtual buttons.
        /// </summary>
        public bool? IsShowDuringStandbyEnabled { get; set; }

        /// <summary>
        /// Represents if virtual buttons are enabled.
        /// </summary>
        public bool? IsEnabled { get; set; }

        /// <summary>
        /// Represents the virtual button theme.
        /// </summary>
        public string Theme { get; set; }


        /// <summary>
        /// Dictionary with Display VirtualButtons.
        /// </summary>
        public Dictionary<string, VirtualButton> Buttons { get; set; }
    }

    /// <summary>
    /// Represents the document type for Display VirtualButtonIcon.
    /// </summary>
    public class VirtualButton
    {
        /// <summary>
        /// Represents the current ON/OFF state value of a button.
        /// </summary>
        public bool? Value { get; set; }

        /// <summary>
        /// Represents the name to be displayed of a button.
        /// </summary>
        public string Name { get; set; }
    }
}
