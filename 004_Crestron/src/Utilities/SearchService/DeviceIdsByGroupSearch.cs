/*
 * Request parameters for finding device ids by group.
 */
namespace Crestron.Utilities.SearchService
{
    public class DeviceIdsByGroupSearch
    {

        public DeviceIdsByGroupSearch()
        {
            // DeviceModelType starts as "All" unless the caller sets it.
            DeviceModelType = "All";
        }

        public string GroupIds { get; set; }

        public string DeviceModelType { get; set; }

        public string AccountId { get; set; }

    }

}
