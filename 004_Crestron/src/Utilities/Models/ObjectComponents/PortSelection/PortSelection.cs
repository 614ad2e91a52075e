/*
 * Stores a port selection document: an enabled flag, a list of port names, and a Flows object that
 * gives each traffic kind (Dante, Mgmt, Nax, Usb, Video) its own ExtPort string.
 */
using Crestron.Component.Models;
using System.Collections.Generic;

namespace Crestron.Utilities.Models.ObjectComponents.PortSelection
{
    [DatabaseDocument]
    public class PortSelection : DevicePropertyDocument
    {
            public bool? IsEnabled { get; set; }

            public List<string> PortList { get; set; }

            public Flows Flows { get; set; }
    }

    /// <summary>
    /// The five flow classes share one ExtPort shape but are distinct types, so one cannot stand in
    /// for another.
    /// </summary>
    public class Flows
    {

            public Dante Dante { get; set; }

            public Mgmt Mgmt { get; set; }

            public Nax Nax { get; set; }

            public Usb Usb { get; set; }

            public Video Video { get; set; }
    }

    public class Dante
    {
            public string ExtPort { get; set; }
    }

    public class Mgmt
    {
            public string ExtPort { get; set; }
    }

    public class Nax
    {
            public string ExtPort { get; set; }
    }

    public class Usb
    {
            public string ExtPort { get; set; }
    }

    public class Video
    {
            public string ExtPort { get; set; }
    }
}
