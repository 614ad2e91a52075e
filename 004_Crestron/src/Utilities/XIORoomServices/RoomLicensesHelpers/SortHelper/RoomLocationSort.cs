/*
 * Orders rooms by TopParentGroupName, descending only when sortCriteria is "desc" in any case. A
 * null or any other value sorts ascending, and the result is a new list.
 */
using Crestron.Utilities.SearchService;
using Crestron.Utilities.XIORoomServices.RoomLicensesHelpers.Models;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Crestron.Utilities.XIORoomServices.RoomLicensesHelpers.SortHelper
{
    public class RoomLocationSort : ISortFilter
    {
        public async Task<List<RoomServicesDetails_New>> SortRecords(List<RoomServicesDetails_New> roomServices, List<IndexedAccountServicesInfo> accountServices, string sortCriteria)
        {
            if(sortCriteria?.ToLower() == "desc")
                roomServices = roomServices.OrderByDescending(e => e.TopParentGroupName).ToList();
            else
                roomServices = roomServices.OrderBy(e => e.TopParentGroupName).ToList();
            return await Task.FromResult(roomServices);
        }
    }
}
