/*
 * Finds rooms when a date range and search text are both given. It first queries the account
 * services index for licenses in Added status within the search's FromDate–ToDate window. It then
 * runs the text filter chosen by SearchBy over only the rooms those licenses belong to, and
 * finally applies the expired-licenses-only filter. Any missing input yields an empty list: no
 * account services, no date-range licenses, or no account groups.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Crestron.Utilities.Models;
using Crestron.Utilities.SearchService;
using Crestron.Utilities.XIORoomServices.RoomLicensesHelpers.Models;

namespace Crestron.Utilities.XIORoomServices.RoomLicensesHelpers.SearchHelper
{
  public class AllFiltersSearchProcessor : ISearchProcessor
  {
    #region Members
    /// <summary>
    /// Created once in the constructor and used only for the date-range license query.
    /// </summary>
    private readonly AccountServicesHelper _accountServicesHelper = null;
    #endregion

    #region Constructor
    public AllFiltersSearchProcessor()
    {
      _accountServicesHelper = new AccountServicesHelper();
    }
    #endregion

    #region Method
    public async Task<List<RoomServicesDetails_New>> GetRoomServices(RoomsSearch search, List<IndexedGroupInfo> accountGroups, List<IndexedAccountServicesInfo> accountServices)
    {
      var filteredRoomDetails = new List<RoomServicesDetails_New>();

      // The index is queried only when the caller's account services are non-empty; otherwise the
      // result is null and the method returns an empty list.
      var daterangeLicenses = accountServices != null && accountServices.Count > 0 ? await GetDaterangeServices(search) : null;

      if (daterangeLicenses != null && daterangeLicenses.Count > 0 && accountGroups != null && accountGroups.Count > 0)
      {
        // initialize comparison search object with standard search filters
        var searchFilter = SearchOptionsFactory.GetSearchFilter(search.SearchBy);

        // Distinct stops a room with several licenses in the window from being passed more than
        // once.
        var daterangeRoomIds = daterangeLicenses.Select(e => e.RoomId).Distinct().ToList();
        
        // Paging is cleared on the caller's own search object, so Page and PageSize remain null
        // after this method returns.
        search.Page = null;
        search.PageSize = null;
        filteredRoomDetails = await searchFilter.GetRecordsBySearch(search, accountGroups, daterangeRoomIds);

        // The expiry check uses the full accountServices list passed in, not the date-range
        // licenses fetched above.
        filteredRoomDetails = await ShowExpiredLicensesProcessor.GetRoomServices(search, filteredRoomDetails, accountServices);        
      }

      return filteredRoomDetails;
    }

    private async Task<List<IndexedAccountServicesInfo>> GetDaterangeServices(RoomsSearch search)
    {
      // Guid.Parse throws FormatException when AccountId is not a valid GUID string.
      var accountId = System.Guid.Parse(search.AccountId);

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
