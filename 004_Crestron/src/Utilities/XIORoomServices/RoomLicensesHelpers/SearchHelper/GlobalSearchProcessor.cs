/*
 * Handles a search with text but no date range. It runs the filter selected by SearchBy across all
 * account groups, then applies the expired-licenses filter to what matched.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Crestron.Utilities.SearchService;
using Crestron.Utilities.XIORoomServices.RoomLicensesHelpers.Models;

namespace Crestron.Utilities.XIORoomServices.RoomLicensesHelpers.SearchHelper
{
  public class GlobalSearchProcessor : ISearchProcessor
  {
    #region Methods

    public async Task<List<RoomServicesDetails_New>> GetRoomServices(RoomsSearch search, List<IndexedGroupInfo> accountGroups, List<IndexedAccountServicesInfo> accountServices)
    {
      var filteredRoomDetails = new List<RoomServicesDetails_New>();

      // Without account groups no filter runs, and an empty list is returned.
      if (accountGroups != null && accountGroups.Count > 0)
      {
        // This mutates the caller's search object, so its paging values are null once this method
        // returns.
        search.Page = null;
        search.PageSize = null;
        // initialize comparison search object with standard search filters
        var searchFilter = SearchOptionsFactory.GetSearchFilter(search.SearchBy);

        filteredRoomDetails = await searchFilter.GetRecordsBySearch(search, accountGroups);

        // accountServices is passed on unchecked here. When RoomsWithExpiredLicensesOnly is true,
        // a null list would throw inside the expiry filter.
        filteredRoomDetails = await ShowExpiredLicensesProcessor.GetRoomServices(search, filteredRoomDetails, accountServices);
      }

      return filteredRoomDetails;
    }

    #endregion
  }
}
