/*
 * Plain holders for scheduling-panel commands: a Scheduling command and a registration-change
 * request string.
 */
using Crestron.Utilities.Models.ObjectComponents.SchedulingPanel.Commands.Scheduling;

namespace Crestron.Component.Models
{
    public class Commands
    {
        public Scheduling Scheduling { get; set; }
    }
    public class Registration
    {
        public string GoogleRequestRegistrationChange{ get; set; }
    }
}
