/*
 * AV routing document: a RouteControl block of optional feature toggles and an array of routes,
 * each naming its audio, video, USB and secondary audio sources.
 */
using Crestron.Component.Models;

namespace Crestron.Utilities.Models.ObjectComponents.AvRouting
{
	public class AvRouting : DevicePropertyDocument
    {
        public RouteControl RouteControl { get; set; }

        public Route[] Routes { get; set; }
    }

    public class RouteControl
    {
        /// <summary>
        /// Each toggle is nullable, so an omitted value stays null instead of reading as false.
        /// </summary>
        public bool? IsLayer3Enabled { get; set; }

        public bool? IsUsbFollowsVideoEnabled { get; set; }

        public bool? IsChangeUsbRemoteDeviceEnabled { get; set; }

        public bool? IsSecondaryAudioFollowsVideoEnabled { get; set; }
    }

    public class Route
    {
        public string Name { get; set; }

        public string AudioSource { get; set; }

        public string VideoSource { get; set; }

        public string UsbSource { get; set; }

        public string SecondaryAudioSource { get; set; }

        public bool? AutomaticStreamRoutingEnabled { get; set; }

        public string UniqueId { get; set; }
    }
}
