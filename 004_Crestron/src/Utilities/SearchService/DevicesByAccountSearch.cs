/*
 * Request parameters for a paged device search scoped to an account.
 */
namespace Crestron.Utilities.SearchService
{

    public class DevicesByAccountSearch
    {

        public DevicesByAccountSearch()
        {
            // IgnoreLastConnected starts as true, but because it is nullable a caller can still
            // clear it to null.
            IgnoreLastConnected = true;
        }

        public string AccountId { get; set; }
        public string GroupId { get; set; }
        public string LicenseId { get; set; }
        public string Tag { get; set; }
        public string SortBy { get; set; }
        public int? Page { get; set; }
        public int? PageSize { get; set; }
        public bool? IgnoreLastConnected { get; set; }

    }
}
