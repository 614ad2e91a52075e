namespace Crestron.CynolorMessage
{
    /// <summary>
    /// A CynoLor Telemetry messae, derived from the base Telemetry class
    /// </summary>
    public class TelemetryNotification : Telemetry
    {
        /// <summary>
        /// Gets or sets the body of the response.
        /// </summary>
        public Notification Notification { get; set; }

        /// <summary>
        /// Type is already Put from the Telemetry constructor, which runs first; only the subtype
        /// is set here.
        /// </summary>
        public TelemetryNotification()
        {
            Stype = PayloadSubTypeEnum.Notification;
        }
    }
}
