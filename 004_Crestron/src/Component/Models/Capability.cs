/*
 * Nullable routing-support flags for Input and Output; beside the four routing kinds it adds
 * automatic-routing and pass-through flags, and carries no attributes.
 */
namespace Crestron.Component.Models
{
    public class Capability
    {
        public bool? IsAutomaticRoutingSupported { get; set; }

        public bool? IsAudioRoutingSupported { get; set; }

        public bool? IsVideoRoutingSupported { get; set; }

        public bool? IsUsbRoutingSupported { get; set; }

        public bool? IsStreamRoutingSupported { get; set; }

        public bool? IsPassThru { get; set; }
    }
}
