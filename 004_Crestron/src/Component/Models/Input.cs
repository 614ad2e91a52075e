/*
 * Describes one input endpoint: its identity and firmware, routing capabilities and switches,
 * current audio and video sources, input and output info, and control ports.
 */
namespace Crestron.Component.Models
{
    public class Input
    {
        public string Name { get; set; }

        public string Manufacturer { get; set; }

        public string SerialNumber { get; set; }

        public string FirmwareVersion { get; set; }

        public Capability Capabilities { get; set; }

        public bool? IsAutomaticRoutingEnabled { get; set; }

        /// <summary>
        /// Kept apart from IsAutomaticRoutingEnabled so audio auto-routing can be set on its own;
        /// null in either means unset.
        /// </summary>
        public bool? IsAutomaticAudioRoutingEnabled { get; set; }

        public string AudioSource { get; set; }

        public string VideoSource { get; set; }

        public InputInfo InputInfo { get; set; }

        public OutputInfo OutputInfo { get; set; }

        public Crestron.Device.Models.ControlPorts ControlPorts { get; set; }
    }
}
