/*
 * Holds a page of device search results together with the total match count.
 */
using System.Collections.Generic;

namespace Crestron.Utilities.SearchService
{
    public class AllDeviceView
    {
        public List<AllDeviceModel> Devices { get; set; }
        /// <summary>
        /// Nullable, so a missing total stays null instead of becoming zero.
        /// </summary>
        public long? TotalSearchCount { get; set; }
    }


    public class AllDeviceModel
    {

        public string Id { get; set; }
        public string Cid { get; set; }
        public string SerialNumber { get; set; }
        public string DeviceVersion { get; set; }
        public string Model { get; set; }
        public string Name { get; set; }
        public string MACAddress { get; set; }
        public string UserDeviceName { get; set; }
        public string AccountId { get; set; }

        public string AccountName { get; set; }

        public string GroupId { get; set; }

    }
}
