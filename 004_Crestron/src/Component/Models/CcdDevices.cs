/*
 * Devices keyed by string, plus a nullable Resync flag, carried in ConnectedDevices.CcdDevices.
 */
using System.Collections.Generic;
using Crestron.Device.Models;

namespace Crestron.Component.Models
{
    public class CcdDevices
    {
        public bool? Resync { get; set; }

        public Dictionary<string, DeviceObject> DeviceList { get; set; }
    }
}
