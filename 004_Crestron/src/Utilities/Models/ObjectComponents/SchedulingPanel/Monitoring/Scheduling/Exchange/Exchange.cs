/*
 * Holds the monitoring-side Registration, which carries the Exchange code, status and URL strings.
 */
namespace Crestron.Utilities.Models.ObjectComponents.SchedulingPanel.Monitoring.Scheduling.Exchange
{
    public class Exchange
    {
        public Registration.Registration Registration { get; set; }
    }
}
