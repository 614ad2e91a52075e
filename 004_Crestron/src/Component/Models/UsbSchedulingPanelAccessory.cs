using Crestron.Utilities;

namespace Crestron.Component.Models
{
    /// <summary>
    /// USB accessory connected to a scheduling panel.
    /// </summary>
    [DatabaseDocument]
    public class UsbSchedulingPanelAccessory : DevicePropertyDocument
    {
        public string AccessoryType { get; set; }

        /// <summary>
        /// Nullable, so an absent value stays null rather than reading as false.
        /// </summary>
        public bool? IsCrestronAccessoryConnected { get; set; }
    }
}
