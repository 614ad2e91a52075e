/*
 * Request parameters for a group status view search, with plain string filters and nullable
 * paging.
 */
namespace Crestron.Utilities.SearchService
{
    public class GroupStatusViewSearch
    {
        public string AccountId { get; set; }
        public string GroupIds { get; set; }

        public string DeviceModelType { get; set; }

        public string SearchCriteria { get; set; }

        public string SortCriteria { get; set; }

        public string SortDirection { get; set; }

        public int? Page { get; set; }

        public int? PageSize { get; set; }

    }

}
