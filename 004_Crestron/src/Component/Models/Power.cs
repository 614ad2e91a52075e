using Crestron.Utilities;
using Newtonsoft.Json;

namespace Crestron.Component.Models
{
    /// <summary>
    /// Every flag is nullable, so a value the device never reported stays null rather than reading
    /// as false.
    /// </summary>
    [DatabaseDocument]
    public class Power : DevicePropertyDocument
    {
        /// <summary>
        /// Indication if power is on / off.
        /// </summary>
        public bool? IsOn { get; set; }

        /// <summary>
        /// Indication if device supports discrete on / off feedback.
        /// </summary>
        [DeviceReadonly]
        public bool? IsPowerFeedbackSupported { get; set; }

        /// <summary>
        /// Indication if device supports discrete power on / off commands.
        /// </summary>
        [DeviceReadonly]
        public bool? IsDiscretePowerSupported { get; set; }

        /// <summary>
        /// Indication if device supports only power toggling.
        /// </summary>
        [DeviceReadonly]
        public bool? IsPowerToggleSupported { get; set; }

    }
}
