/*
 * One USB port's state: identity strings, pair and unpair flags with their status flags, mode and
 * transport strings, and a nested UsbPairing. IsAutoUsbPairingEnabled is typed as a string, unlike
 * the bool? flags beside it.
 */
using Crestron.Component.Models;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace Crestron.Utilities.Models.ObjectComponents.Usb
{
    public class UsbPort
    {
        public string Uuid { get; set; }

        public string Name { get; set; }

        public bool? Pair { get; set; }

        public bool? UnPair { get; set; }

        public bool? Paired { get; set; }

        public bool? HostEnumerated { get; set; }

        public bool? IsActive { get; set; }

        public bool? IsDeviceSuspended { get; set; }

        public string Mode { get; set; }

        public string Transport { get; set; }

        public string IsAutoUsbPairingEnabled { get; set; }

        public UsbPairing UsbPairing { get; set; }
    }
}
