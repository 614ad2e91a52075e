/*
 * Stored record of installed software: a list of components, each with name, version, build time
 * and category and nested through SubComponents, plus LastInstalledPufVersion.
 */
using System;
using System.Collections.Generic;
using Crestron.Utilities;

namespace Crestron.Component.Models
{
    [DatabaseDocument()]
    public class SystemVersions : DevicePropertyDocument
    {
        public List<Component> Components { get; set; }
        public string LastInstalledPufVersion { get; set; }
    }

    public class Component
    {
        public string Name { get; set; }
        public string Version { get; set; }
        public DateTime? BuildTime { get; set; }
        public string Category { get; set; }
        public List<Component> SubComponents { get; set; }
    }
}
