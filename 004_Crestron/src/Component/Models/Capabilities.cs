/*
 * Four nullable flags saying which kinds of routing (audio, video, USB, stream) an endpoint
 * supports, each marked DeviceReadonly; null means no value was given.
 */
using Microsoft.AspNet.SignalR.Client;
using Microsoft.AspNet.SignalR;

using Newtonsoft.Json;
using Crestron.Utilities;

namespace Crestron.Component.Models
{
    public class Capabilities
    {
        [DeviceReadonly]
        public bool? IsAudioRoutingSupported { get; set; }

        [DeviceReadonly]
        public bool? IsVideoRoutingSupported { get; set; }

        [DeviceReadonly]
        public bool? IsUsbRoutingSupported { get; set; }

        [DeviceReadonly]
        public bool? IsStreamRoutingSupported { get; set; }
    }
}
