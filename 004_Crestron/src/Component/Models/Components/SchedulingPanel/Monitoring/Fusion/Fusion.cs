namespace Crestron.Component.Models.Components.SchedulingPanel.Monitoring.Fusion
{
    /// <summary>
    /// Settings for fusion
    /// </summary>
    public class Fusion
    {
        /// <summary>
        /// Gets or sets the ConnectionStatus.
        /// </summary>
        public string ConnectionStatus { get; set; }

        /// <summary>
        /// Gets or sets the PushRegistrationStatus.
        /// </summary>
        public string PushRegistrationStatus { get; set; }
    }
}
