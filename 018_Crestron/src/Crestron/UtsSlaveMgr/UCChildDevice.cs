/*
 * Describes child devices as plain string properties and groups them in a dictionary keyed by
 * string, which stays null until something assigns it.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Crestron.UtsSlaveMgr
{
    public class UCChildDevice
    {
        public string ConnectionStatus { get; set; }
        public string Model { get; set; }
        public string IpAddress { get; set; }
        public string Type { get; set; }
        public string Status { get; set; }
        public string Firmware { get; set; }
    }

    public class UCChildDevices
    {
        public Dictionary<string, UCChildDevice> ChildDeviceList { get; set; }
    }
}
