/*
 * Monitoring-side Google registration data: a code, a status and a URL, all plain strings that are
 * not validated here.
 */
namespace Crestron.Utilities.Models.ObjectComponents.SchedulingPanel.Monitoring.Scheduling.Google.Registration
{
    public class Registration
    {
        public string GoogleRegistrationCode { get; set; }
        public string GoogleRegistrationStatus { get; set; }
        public string GoogleRegistrationURL { get; set; }
    }
}
