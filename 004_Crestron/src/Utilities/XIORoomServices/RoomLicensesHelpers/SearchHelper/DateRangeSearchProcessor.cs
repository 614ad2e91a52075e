/*
 * Handles a search with a date range but no search text. It runs the filter selected by SearchBy
 * over all account groups and then applies the expired-licenses filter.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Crestron.Utilities.SearchService;
using Crestron.Utilities.XIORoomServices.RoomLicensesHelpers.Models;

namespace Crestron.Utilities.XIORoomServices.RoomLicensesHelpers.SearchHelper
{
  public class DateRangeSearchProcessor : ISearchProcessor
  {
    #region Methods

    public async Task<List<RoomServicesDetails_New>> GetRoomServices(RoomsSearch search, List<IndexedGroupInfo> accountGroups, List<IndexedAccountServicesInfo> accountServices)
    {
      var filteredRoomDetails = new List<RoomServicesDetails_New>();
            
      // An empty or null account services list short-circuits to an empty result before any filter
      // runs.
      if (accountServices != null && accountServices.Count > 0)
      {
        // initialize comparison search object with standard search filters
        var searchFilter = SearchOptionsFactory.GetSearchFilter(search.SearchBy);

        // No room IDs are passed, and unlike the other processors, Page and PageSize are left as
        // the caller set them.
        filteredRoomDetails = await searchFilter.GetRecordsBySearch(search, accountGroups);

        filteredRoomDetails = await ShowExpiredLicensesProcessor.GetRoomServices(search, filteredRoomDetails, accountServices);
      }

      return filteredRoomDetails;
    }

    #endregion
  }
}
