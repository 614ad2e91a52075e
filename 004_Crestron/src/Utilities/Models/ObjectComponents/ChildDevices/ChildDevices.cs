/*
 * Child devices of a device, stored as a dictionary from string key to entry; here
 * DatabaseDocument sits on the property rather than on the class. Each entry keeps connection,
 * network, type, status and firmware as strings.
 */
using System;
using System.Collections.Generic;
using Crestron.Component.Models;

namespace Crestron.Utilities.Models.ObjectComponents.ChildDevices
{
    public class ChildDevices : DevicePropertyDocument
    {
        [DatabaseDocument]
        public Dictionary<string, ChildDeviceList> ChildDeviceList { get; set; }
    }
    public class ChildDeviceList
    {
        public string ConnectionStatus { get; set; }
        public string Model { get; set; }
        public string IpAddress { get; set; }
        public string MacAddress { get; set; }
        public string Type { get; set; }
        public string Status { get; set; }
        public string FirmwareVersion { get; set; }
    }
}
