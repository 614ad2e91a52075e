/*
 * Holds one Registration from the nested Registration namespace and serves as Scheduling's
 * Exchange command member.
 */
namespace Crestron.Utilities.Models.ObjectComponents.SchedulingPanel.Commands.Scheduling.Exchange
{
    public class Exchange
    {
        public Registration.Registration Registration { get; set; }
    }
}
