/*
 * Carries a single string for an Exchange registration change request, with no checks.
 */
namespace Crestron.Utilities.Models.ObjectComponents.SchedulingPanel.Commands.Scheduling.Exchange.Registration
{
    public class Registration
    {
        public string ExchangeRequestRegistrationChange { get; set; }
    }
}
