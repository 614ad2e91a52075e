/*
 * Its Registration type is named without qualification, unlike Exchange's
 * Registration.Registration.
 */
using Crestron.Component.Models;

namespace Crestron.Utilities.Models.ObjectComponents.SchedulingPanel.Commands.Scheduling.Google
{
    public class Google
    {
        public Registration Registration { get; set; }
    }

}
