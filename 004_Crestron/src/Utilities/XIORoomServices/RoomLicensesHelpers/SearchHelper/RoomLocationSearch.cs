/*
 * Implements the RoomLocation search option. It loads room details for the account's groups,
 * optionally narrows them to the given room IDs, and keeps rooms whose location or hierarchy text
 * contains the search text, ignoring case.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Crestron.Utilities.SearchService;
using Crestron.Utilities.XIORoomServices.RoomLicensesHelpers.Models;

namespace Crestron.Utilities.XIORoomServices.RoomLicensesHelpers.SearchHelper
{
  public class RoomLocationSearch : ISearchOptions
  {
    #region Methods

    public async Task<List<RoomServicesDetails_New>> GetRecordsBySearch(RoomsSearch search, List<IndexedGroupInfo> accountGroups, List<string> roomIds = null)
    {
      var filteredRoomDetails = new List<RoomServicesDetails_New>();

      // The criteria is lower-cased once here and compared against lower-cased fields below. A
      // null SearchCriteria throws NullReferenceException.
      var searchCriteria = search.SearchCriteria.ToLower();

      // get room details
      var accountRoomDetails = await RoomDetailsProcessor.GetRoomDetails(search.AccountId, accountGroups);
      if (accountRoomDetails != null && accountRoomDetails.Count > 0)
      {
        // When room IDs are given, only rooms in that list survive, and duplicates in roomIds
        // repeat rooms; an empty or null list means no narrowing.
        if (roomIds != null && roomIds.Count > 0)
          accountRoomDetails = (from room in roomIds
                                join ard in accountRoomDetails on room equals ard.RoomId.ToString()
                                select ard).ToList();

        // PLINQ without AsOrdered, so result order need not match input order. A room matches on
        // either field. For example, criteria "floor" matches hierarchy "Building/Floor 2" even
        // when RoomLocation is null.
        filteredRoomDetails = (from e in accountRoomDetails.AsParallel().WithDegreeOfParallelism(System.Environment.ProcessorCount)
                               where (e.RoomLocation != null && e.RoomLocation.ToLower().Contains(searchCriteria)) 
                               || (e.RoomHierarchy != null && e.RoomHierarchy.ToLower().Contains(searchCriteria))
                               select e).ToList();
      }

      return filteredRoomDetails;
    }

    #endregion
  }
}
