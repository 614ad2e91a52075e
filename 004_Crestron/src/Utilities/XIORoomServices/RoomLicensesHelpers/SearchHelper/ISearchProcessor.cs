/*
 * Declares one asynchronous contract: given a room search and lists of indexed group and account
 * service info, it produces a list of room service details.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Crestron.Utilities.SearchService;
using Crestron.Utilities.XIORoomServices.RoomLicensesHelpers.Models;

namespace Crestron.Utilities.XIORoomServices.RoomLicensesHelpers.SearchHelper
{
    public interface ISearchProcessor
    {
        Task<List<RoomServicesDetails_New>> GetRoomServices(RoomsSearch search, List<IndexedGroupInfo> accountGroups, List<IndexedAccountServicesInfo> accountServices);
    }
}
