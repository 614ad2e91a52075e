using Crestron.Utilities.SearchService;
using Crestron.Utilities.XIORoomServices.RoomLicensesHelpers.Models;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Crestron.Utilities.XIORoomServices.RoomLicensesHelpers.SortHelper
{
    /// <summary>
    /// Default sort, also returned by SortFactory for any unknown key; orders by RoomName alone.
    /// </summary>
    public class RoomNameSort : ISortFilter
    {
        /// <summary>
        /// This function sorts records based on Room Name
        /// </summary>
        /// <param name="roomServices"></param>
        /// <param name="accountServices"></param>
        /// <param name="sortCriteria"></param>
        /// <returns></returns>
        public async Task<List<RoomServicesDetails_New>> SortRecords(List<RoomServicesDetails_New> roomServices, List<IndexedAccountServicesInfo> accountServices, string sortCriteria)
        {
            //Check for Sort direction and sort accordingly
            if (string.IsNullOrEmpty(sortCriteria))
                sortCriteria = "asc";
            // Case-insensitive check; any other value, including null or empty, sorts ascending.
            if (sortCriteria.ToLower() == "desc")
                roomServices = roomServices.OrderByDescending(e => e.RoomName).ToList();
            else
                roomServices = roomServices.OrderBy(e => e.RoomName).ToList();

            // The sort runs synchronously; the Task only satisfies ISortFilter.
            return await Task.FromResult(roomServices);
        }
    }
}
