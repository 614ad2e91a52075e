/*
 * Chooses which ISearchProcessor handles a rooms search, based on which of the date and text
 * fields are filled in.
 */
using Crestron.Utilities.XIORoomServices.RoomLicensesHelpers.Models;

namespace Crestron.Utilities.XIORoomServices.RoomLicensesHelpers.SearchHelper
{
  public class SearchProcessorFactory
  {
    #region Methods

    public static ISearchProcessor GetSearchProcessor(RoomsSearch search)
    {
      ISearchProcessor searchFilter;

      // The order of checks matters: both dates plus text must be tested first. For example,
      // FromDate and ToDate set with SearchCriteria "lab" gives AllFiltersSearchProcessor, the
      // same dates without text give DateRangeSearchProcessor, and a single date with text gives
      // GlobalSearchProcessor.
      if (!string.IsNullOrEmpty(search.FromDate) && !string.IsNullOrEmpty(search.ToDate) && !string.IsNullOrEmpty(search.SearchCriteria))
      {
        searchFilter = new AllFiltersSearchProcessor();
      }
      else if (!string.IsNullOrEmpty(search.FromDate) && !string.IsNullOrEmpty(search.ToDate))
      {
        searchFilter = new DateRangeSearchProcessor();
      }
      else if (!string.IsNullOrEmpty(search.SearchCriteria))
      {
        searchFilter = new GlobalSearchProcessor();
      }
      else
      {
        searchFilter = new NoFiltersProcessor();
      }

      return searchFilter;
    }

    #endregion
  }
}
