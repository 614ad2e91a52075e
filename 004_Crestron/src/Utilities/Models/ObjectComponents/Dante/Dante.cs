/*
 * Stored Dante audio settings as a dictionary of DantePorts keyed by string. Each port entry
 * carries its id, the device name, the configured source with its option name and version, and the
 * currently active source.
 */
using System.Collections.Generic;
using Crestron.Component.Models;

namespace Crestron.Utilities.Models.ObjectComponents.Dante
{
    [DatabaseDocument]
    public class Dante : DevicePropertyDocument
    {
        public Dictionary<string, DantePorts> DantePorts { get; set; }
    }

    public class DantePorts
    {
        public string PortId { get; set; }
        public string DanteDeviceName { get; set; }
        public string DanteAudioSource { get; set; }
        public string DanteAudioSourceOptionsName { get; set; }
        public string DanteAudioSourceOptionsVersion { get; set; }
        public string ActiveDanteAudioSource { get; set; }
    }
}
