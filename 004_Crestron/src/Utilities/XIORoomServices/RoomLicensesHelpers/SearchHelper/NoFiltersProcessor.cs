/*
 * Handles a search with neither dates nor text. It keeps the account groups whose type is Room and
 * returns the matching room details, then applies the expired-licenses filter.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Crestron.Utilities.Models;
using Crestron.Utilities.Models.Group;
using Crestron.Utilities.SearchService;
using Crestron.Utilities.XIORoomServices.RoomLicensesHelpers.Models;

namespace Crestron.Utilities.XIORoomServices.RoomLicensesHelpers.SearchHelper
{
  public class NoFiltersProcessor : ISearchProcessor
  {
    #region Methods

    public async Task<List<RoomServicesDetails_New>> GetRoomServices(RoomsSearch search, List<IndexedGroupInfo> accountGroups, List<IndexedAccountServicesInfo> accountServices)
    {
      var filteredRoomDetails = new List<RoomServicesDetails_New>();

      if (accountGroups != null && accountGroups.Count > 0)
      {

        // GroupType is stored as a string, so it is compared against the enum member's name.
        var filteredRooms = accountGroups.Where(e => e.GroupType == GroupType.Room.ToString()).ToList();

        if (filteredRooms != null && filteredRooms.Count > 0)
        {
          // get room details
          var accountRoomDetails = await RoomDetailsProcessor.GetRoomDetails(search.AccountId, accountGroups);

          if (accountRoomDetails != null && accountRoomDetails.Count > 0)
          {
            // Output follows the order of filteredRooms. A room group with no loaded details is
            // dropped rather than returned empty.
            filteredRoomDetails = (from fr in filteredRooms
                                   join ard in accountRoomDetails on fr.Id equals ard.RoomId.ToString()
                                   select ard).ToList();

            // The expiry filter runs only when room details were found; other paths return the
            // empty list.
            filteredRoomDetails = await ShowExpiredLicensesProcessor.GetRoomServices(search, filteredRoomDetails, accountServices);
          }

        }
      }

      return filteredRoomDetails;
    }

    #endregion
  }
}
