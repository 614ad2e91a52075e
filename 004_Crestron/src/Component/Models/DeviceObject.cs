/*
 * Wraps one Crestron.Device.Models.Device so it can sit in CcdDevices.DeviceList.
 */
using Crestron.Device.Models;

namespace Crestron.Component.Models
{
    public class DeviceObject
    {
        public Crestron.Device.Models.Device Device { get; set; }
    }
}
