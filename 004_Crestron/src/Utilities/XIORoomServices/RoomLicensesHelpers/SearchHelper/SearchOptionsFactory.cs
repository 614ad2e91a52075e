/*
 * Maps the SearchBy string to the ISearchOptions filter that selects matching room details,
 * returning a new instance on each call.
 */
using Crestron.Utilities.XIORoomServices.RoomLicensesHelpers.Enums;

namespace Crestron.Utilities.XIORoomServices.RoomLicensesHelpers.SearchHelper
{
  public class SearchOptionsFactory
  {
    #region Methods

    public static ISearchOptions GetSearchFilter(string searchBy)
    {
      ISearchOptions searchFilter = null;

      // Cases compare against enum member names exactly and case-sensitively. So "roomname" or a
      // null value falls through to AllSearch.
      switch (searchBy)
      {
        case nameof(SearchFilters.RoomHierarchy):
          {
            searchFilter = new RoomHierarchySearch();
            break;
          }
        case nameof(SearchFilters.RoomName):
          {
            searchFilter = new RoomNameSearch();
            break;
          }
        case nameof(SearchFilters.RoomLocation):
          {
            searchFilter = new RoomLocationSearch();
            break;
          }
        case nameof(SearchFilters.DateRange):
          {
            searchFilter = new DateRangeSearch();
            break;
          }
        default:
          {
            searchFilter = new AllSearch();
            break;
          }
      }

      return searchFilter;
    }

    #endregion
  }
}
