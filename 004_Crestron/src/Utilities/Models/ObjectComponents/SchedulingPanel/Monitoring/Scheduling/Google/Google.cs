/*
 * Holds the monitoring-side Registration, which carries the Google code, status and URL strings.
 */
namespace Crestron.Utilities.Models.ObjectComponents.SchedulingPanel.Monitoring.Scheduling.Google
{
    public class Google
    {
        public Registration.Registration Registration { get; set; }
    }
}
