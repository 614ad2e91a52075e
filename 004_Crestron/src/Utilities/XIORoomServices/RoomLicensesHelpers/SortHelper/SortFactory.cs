using Crestron.Utilities.XIORoomServices.RoomLicensesHelpers.Enums;
using Crestron.Utilities.XIORoomServices.RoomLicensesHelpers.SortHelper;

namespace Crestron.Utilities.XIORoomServices.RoomLicensesHelpers.SortHelper
{
    /// <summary>
    /// Sort Factory used to determine which type of sort object to return
    /// </summary>
    public class SortFactory
    {
        /// <summary>
        /// Returns the sort object
        /// </summary>
        /// <param name="sortBy"></param>
        /// <returns></returns>
        public static ISortFilter GetSortObject(string sortBy)
        {
            // Keys must match the enum names exactly and case-sensitively, so a differently cased,
            // null or unknown key falls through to RoomNameSort.
            ISortFilter sortObject;

            //Choosing the sort as per sortCriteria
            if (sortBy == SearchFilters.RoomLocation.ToString())
                sortObject = new RoomLocationSort();

            else if (sortBy == SearchFilters.EndpointManagement.ToString())
                sortObject = new EndpointManagementSort();
            else if (sortBy == SearchFilters.SupportService.ToString())
                sortObject = new SupportServiceSort();
            else if (sortBy == SearchFilters.WorkplaceAnalytics.ToString())
                sortObject = new WorkplaceAnalyticsSort();
            else
                sortObject = new RoomNameSort();

            // A new instance is created on every call, so sorters are never shared between
            // callers.
            return sortObject;
        }
    }
}
