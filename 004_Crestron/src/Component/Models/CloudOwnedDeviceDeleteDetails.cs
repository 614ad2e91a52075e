/*
 * Holds the identifiers of cloud-owned devices to delete.
 */
namespace Crestron.Component.Models
{
    using System.Collections.Generic;

    public class CloudOwnedDeviceDeleteDetails
    {
        public IEnumerable<string> DeviceIds { get; set; }
    }
}
