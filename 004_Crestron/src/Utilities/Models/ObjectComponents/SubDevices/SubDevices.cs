/*
 * A document marked [DatabaseDocument] whose DeviceList maps string keys to Device.Models.Device
 * entries.
 */
using System.Collections.Generic;
using Crestron.Component.Models;
using Crestron.Device.Models;


namespace Crestron.Utilities.Models.ObjectComponents.SubDevices
{
    [DatabaseDocument]
    public class SubDevices : DevicePropertyDocument
    {
        public Dictionary<string,Device.Models.Device> DeviceList { get; set; }
    }
}
