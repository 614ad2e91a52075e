/*
 * Device property document, marked for database storage, that groups a CoolDown and a WarmUp
 * component.
 */
using Crestron.Utilities;
using Crestron.Utilities.Models.ObjectComponents.PowerWarmUpCoolDown;

namespace Crestron.Component.Models
{
    [DatabaseDocument]
    public class PowerWarmUpCoolDown : DevicePropertyDocument
    {
        public CoolDown CoolDown { get; set; }
        public WarmUp WarmUp { get; set; }

    }
}
