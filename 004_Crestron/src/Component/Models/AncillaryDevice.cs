/*
 * Describes one ancillary device sent in registration requests: identifiers, device and driver
 * information, parent, and an optional cloud-owned flag.
 */
namespace Crestron.Component.Models
{
    public class AncillaryDevice
    {
        public string cid { get; set; }
        public string RegistrationId { get; set; }
        public DeviceInfo DeviceInfo { get; set; }
        public BasicDriverInformation BasicDriverInformation { get; set; }
        public ParentInfo ParentInfo { get; set; }
        public bool? CloudOwned { get; set; }
    }
}
