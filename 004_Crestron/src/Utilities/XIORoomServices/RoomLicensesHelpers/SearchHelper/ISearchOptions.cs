/*
 * Searches room service records using RoomsSearch criteria and the account's groups, optionally
 * restricted to the given room ids; roomIds defaults to null.
 */
using Crestron.Utilities.SearchService;
using Crestron.Utilities.XIORoomServices.RoomLicensesHelpers.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Crestron.Utilities.XIORoomServices.RoomLicensesHelpers.SearchHelper
{
    public interface ISearchOptions
    { 
        Task<List<RoomServicesDetails_New>> GetRecordsBySearch(RoomsSearch search, List<IndexedGroupInfo> accountGroups, List<string> roomIds = null);
    }
}
