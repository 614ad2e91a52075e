/*
 * Database document holding one text field for Bluetooth headset status, plus a private version
 * string.
 */
using Crestron.Component.Models;
using Crestron.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Crestron.Component.Models
{
    [DatabaseDocument]
    public class Headset : DevicePropertyDocument
    {
        private string CurrentVersion { get; set; } = "2.0.0";

        public string BluetoothHeadsetStatus { get; set; }
    }
}
