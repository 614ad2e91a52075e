namespace Crestron.Component.Models.Components.SchedulingPanel.Config.Scheduling.Fusion
{
    /// <summary>
    /// Settings for Fusion
    /// </summary>
    public class Fusion
    {
        /// <summary>
        /// Gets or sets the value that specifies if find button will be shown on the touch panel.
        /// </summary>
        public bool? FindButtonEnabled { get; set; }

        /// <summary>
        /// Gets or sets the value that determines if push registration is enabled.
        /// </summary>
        public bool? PushRegistrationEnabled { get; set; }
    }

}
