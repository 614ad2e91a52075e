namespace Crestron.Component.Models.Components.SchedulingPanel.Config.General
{
    /// <summary>
    /// obj/component providing key name, value. Although unlikely, string values are possible.
    /// </summary>
    public class General
    {
        /// <summary>
        /// Gets or sets name to be displayed on touch screen.
        /// This should match the room name that may appear elsewhere.
        /// </summary>
        public string RoomDisplayName { get; set; }
        /// <summary>
        /// Gets or sets the level of information to be displayed on scheduling panel.
        /// </summary>
        public string PrivacyLevel { get; set; }
        /// <summary>
        /// Gets or Sets the value that specifies the number of hours that must pass without
        /// receiving a heartbeat before the touch panel displays "Device Offline" indication.
        /// </summary>
        public int? OfflineIndicationHours { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether the occupancy display for this device is enabled.
        /// If set to false, occupancy status will not be displayed.
        /// </summary>
        public bool? OccupancyDisplayEnabled { get; set; }
    }
}
