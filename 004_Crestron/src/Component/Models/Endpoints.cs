/*
 * Marked DatabaseDocument, it keeps input and output endpoints in two separate string-keyed
 * dictionaries.
 */
using System.Collections.Generic;
using Crestron.Device.Models;
using Crestron.Utilities;

namespace Crestron.Component.Models
{
    [DatabaseDocument]
    public class Endpoints : DevicePropertyDocument
    {
        public Dictionary<string, Input> Inputs { get; set; }

        public Dictionary<string, Output> Outputs { get; set; }
    }
}
