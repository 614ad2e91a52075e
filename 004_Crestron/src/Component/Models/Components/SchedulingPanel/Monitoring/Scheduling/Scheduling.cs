namespace Crestron.Component.Models.Components.SchedulingPanel.Monitoring.Scheduling
{
    /// <summary>
    /// Settings for supported scheduling source
    /// </summary>
    public class Scheduling
    {
        /// <summary>
        /// Gets or sets the ConnectionStatus of Scheduling source.
        /// </summary>
        public string ConnectionStatus { get; set; }
        /// <summary>
        /// Gets or sets the connection status message for Scheduling source.
        /// </summary>
        public string ConnectionStatusMessage { get; set; }
        /// <summary>
        /// Gets or sets the CalendarSyncStatus.
        /// </summary>
        public string CalendarSyncStatus { get; set; }
        /// <summary>
        /// Settings for Google as scheduling source
        /// </summary>
        public Crestron.Utilities.Models.ObjectComponents.SchedulingPanel.Monitoring.Scheduling.Google.Google Google { get; set; }
        /// <summary>
        /// Settings for Exchange as scheduling source
        /// </summary>
        public Crestron.Utilities.Models.ObjectComponents.SchedulingPanel.Monitoring.Scheduling.Exchange.Exchange Exchange { get; set; }
        /// <summary>
        /// Gets or sets the PushRegistrationStatus.
        /// </summary>
        public string PushRegistrationStatus { get; set; }
    }
}
