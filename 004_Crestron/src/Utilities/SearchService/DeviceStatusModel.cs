/*
 * Holds one device status record as it is read from the index. Connection status defaults to
 * "Offline", so a device whose data has no value stays "Offline" rather than null.
 */
using System;

namespace Crestron.Utilities.SearchService
{
    public class DeviceStatusModel
    {
        /// <summary>
        /// Set in the constructor, so a serializer that calls the parameterless constructor and
        /// then skips a missing property leaves "Offline" in place.
        /// </summary>
        private string _connectedToIoTHub;

        public DeviceStatusModel()
        {
            _connectedToIoTHub = "Offline";
        }

        public string Id { get; set; }
        public string Cid { get; set; }

        public string UserDeviceName { get; set; }

        public string Model { get; set; }

        public string DeviceVersion { get; set; }

        public string SerialNumber { get; set; }

        public string MACAddress { get; set; }

        public string ConnectedToIoTHub
        {
            get { return _connectedToIoTHub; }
            // The setter stores whatever it gets, including null, and this replaces the "Offline"
            // default.
            set { _connectedToIoTHub = value; }
        }

        public string DeliveryState { get; set; }
        public string DeviceId { get; set; }
        public string Name { get; set; }
        public string AccountId { get; set; }
        public string GroupId { get; set; }
        public string DocumentType { get; set; }
        public string ParentCid { get; set; }
        public bool? CloudOwnedDevice { get; set; }
        public DateTime? LastUpdatedTime { get; set; }

        public bool? IsDeleted { get; set; }

        public string OccupancyStatus { get; set; }

        public int? PeopleCount { get; set; }

        public bool? DockState { get; set; }
    }
}
