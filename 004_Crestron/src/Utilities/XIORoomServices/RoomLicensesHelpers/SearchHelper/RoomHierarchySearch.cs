/*
 * Implements the RoomHierarchy search option by treating SearchCriteria as a group ID. When room
 * IDs are supplied, it joins them into a comma-separated string and switches the group type from
 * Group to Room. It then looks up the group with that ID in accountGroups, and returns the list
 * created at its start.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Crestron.Utilities.Models.Group;
using Crestron.Utilities.SearchService;
using Crestron.Utilities.XIORoomServices.RoomLicensesHelpers.Models;

namespace Crestron.Utilities.XIORoomServices.RoomLicensesHelpers.SearchHelper
{
  public class RoomHierarchySearch : ISearchOptions
  {
    #region Methods

    public async Task<List<RoomServicesDetails_New>> GetRecordsBySearch(RoomsSearch search, List<IndexedGroupInfo> accountGroups, List<string> roomIds = null)
    {
      var filteredRoomDetails = new List<RoomServicesDetails_New>();

      var roomIdsString = string.Empty;
      var groupType = GroupType.Group.ToString();
      var groupId = search.SearchCriteria;

      if (roomIds != null && roomIds.Count > 0)
      {
        // For example, ["a","b"] becomes "a,b".
        roomIdsString = string.Join(",", roomIds);
        groupType = GroupType.Room.ToString();
      }

      // FirstOrDefault yields null when no group has this ID; a null accountGroups makes Where
      // throw ArgumentNullException.
      var group = accountGroups.Where(e => e.Id == groupId).FirstOrDefault();

      return filteredRoomDetails;
    }

    #endregion
  }
}
