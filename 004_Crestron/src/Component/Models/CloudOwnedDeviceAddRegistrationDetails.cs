/*
 * Holds the Cid, model name and category for adding a cloud-owned device.
 */
namespace Crestron.Component.Models
{
    public class CloudOwnedDeviceAddRegistrationDetails
    {
        public string Cid { get; set; }
        public string ModelName { get; set; }
        public string Category { get; set; }
    }
}
