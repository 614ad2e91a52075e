/*
 * Implements the DateRange search option. It fetches Added-status licenses in the search's date
 * window from the account services index, loads room details for the account's groups, and returns
 * the details of the rooms that hold such licenses. An empty list comes back when either lookup
 * returns nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Crestron.Utilities.Models;
using Crestron.Utilities.SearchService;
using Crestron.Utilities.XIORoomServices.RoomLicensesHelpers.Models;

namespace Crestron.Utilities.XIORoomServices.RoomLicensesHelpers.SearchHelper
{
  public class DateRangeSearch : ISearchOptions
  {
    #region Members
    private readonly AccountServicesHelper _accountServicesHelper = null;
    #endregion

    #region Constructor
    public DateRangeSearch()
    {
      _accountServicesHelper = new AccountServicesHelper();
    }
    #endregion

    #region Methods

    /// <summary>
    /// The roomIds argument is not read here; the room set comes entirely from the date-range
    /// query.
    /// </summary>
    public async Task<List<RoomServicesDetails_New>> GetRecordsBySearch(RoomsSearch search, List<IndexedGroupInfo> accountGroups, List<string> roomIds = null)
    {
      var filteredRoomDetails = new List<RoomServicesDetails_New>();

      var daterangeLicenses = await GetDaterangeServices(search);

      if (daterangeLicenses != null && daterangeLicenses.Count > 0)
      {
        // get room details
        var accountRoomDetails = await RoomDetailsProcessor.GetRoomDetails(search.AccountId, accountGroups);
        // Room details are loaded only after the license query has matched something, which saves
        // a lookup when no license falls in the range.
        if (accountRoomDetails != null && accountRoomDetails.Count > 0)
        {
          var daterangeRoomIds = daterangeLicenses.Select(e => e.RoomId).Distinct().ToList();

          // The join yields one entry per matching pair, ordered by daterangeRoomIds. For example,
          // distinct IDs ["r2","r1"] return r2's details before r1's. A RoomId appearing twice in
          // accountRoomDetails would appear twice here.
          filteredRoomDetails = (from drr in daterangeRoomIds
                                 join ard in accountRoomDetails on drr equals ard.RoomId.ToString()
                                 select ard).ToList();
        }
      }

      return filteredRoomDetails;
    }

    /// <summary>
    /// Builds the same query as AllFiltersSearchProcessor: the parsed account GUID, Added status,
    /// and the search's date strings passed through unchanged.
    /// </summary>
    private async Task<List<IndexedAccountServicesInfo>> GetDaterangeServices(RoomsSearch search)
    {
      var accountId = Guid.Parse(search.AccountId);

      var accountServSearchWithDate = new AccountServicesSearch
      {
        AccountId = accountId,
        Status = LicenseStatus.Added.ToString(),
        FromDate = search.FromDate,
        ToDate = search.ToDate
      };

      var dateFilterAccountServices = await _accountServicesHelper.GetAccountServicesFromSearchIndex(accountServSearchWithDate);

      return dateFilterAccountServices;
    }

    #endregion
  }
}
