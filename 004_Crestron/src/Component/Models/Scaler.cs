using Microsoft.AspNet.SignalR.Client;
using Microsoft.AspNet.SignalR;

using Newtonsoft.Json;
using Crestron.Utilities;

namespace Crestron.Component.Models
{
    /// <summary>
    /// Plain scaler settings. No member checks its documented range: ScalingMode 0 to 30, Underscan
    /// 0 to 25. No member checks the MANUAL or AUTOMATIC choice either. Per its summary,
    /// UserResolutionIndex only matters in MANUAL mode and must match an entry in the resolutions
    /// table.
    /// </summary>
    public class Scaler
    {
        /// <summary>
        /// Select the display mode from one of the user resolutions from the list specified in the properties.
        /// MANUAL: Select the resolution from the Manager.
        /// AUTOMATIC: Automatically selects the resolution based on user preferences, or UnderscanOff if user
        /// preferences are not detected, with the following priorities:
        ///     1. User defined resolution
        ///     2. Acquired display’s preferred timing
        ///     3. Chassis preferred timing (Acquired at boot up)
        ///     4. Same detected input timing from input port
        ///     5. Default factory timing
        ///     6. Use input port’s current detected timing
        /// </summary>
        public string DisplayMode { get; set; }

        /// <summary>
        /// Use in manual mode. Must be a valid index that matches an item in the resolutions table.
        /// </summary>
        public uint? UserResolutionIndex { get; set; }

        /// <summary>
        /// Use to simulate an image projected onto screen as a tableau. Units are in physical pixels of the connected
        /// resolution for the display.
        /// </summary>
        public uint? HorizontalBezelCompensation { get; set; }

        /// <summary>
        /// Use to simulate an image projected onto screen as a tableau. Units are in physical pixels of the connected
        /// resolution for the display.
        /// </summary>
        public uint? VerticalBezelCompensation { get; set; }

        /// <summary>
        /// This is the same as Underscan except no scaling is performed – e.g., a pixel in the detected resolution is the
        /// same pixel in the displayed resolution. Useful when mapping analog sources to resolutions.
        /// </summary>
        public string UnderscanMode { get; set; }

        /// <summary>
        /// Setting for the output wall mode.
        /// </summary>
        public uint? WallMode { get; set; }

        /// <summary>
        /// An index into the list of resolutions specified in the property files - Scaling.templ.
        /// Minimum Value: 0 
        /// Maximum Value: 30 
        /// Step Size: 1
        /// </summary>
        public uint? ScalingMode { get; set; }

        /// <summary>
        /// Scaler screen saver on/off
        /// </summary>
        public uint? StandbyTimeout { get; set; }

        /// <summary>
        /// Sets the amount of underscan from 0-25%
        /// Mode: Read/Write
        /// Minimum Value: 0 
        /// Maximum Value: 25.0 
        /// Step Size: 0.1
        /// </summary>
        public ushort? Underscan { get; set; }
    }
}
