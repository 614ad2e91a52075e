/*
 * Monitoring-side Exchange registration data: a code, a status and a URL, all plain strings that
 * are not validated here.
 */
namespace Crestron.Utilities.Models.ObjectComponents.SchedulingPanel.Monitoring.Scheduling.Exchange.Registration
{
    public class Registration
    {
        public string ExchangeRegistrationCode { get; set; }
        public string ExchangeRegistrationStatus { get; set; }
        public string ExchangeRegistrationURL { get; set; }
    }
}
