/*
 * Filters an account's rooms by a free-text search term. RoomDetailsProcessor supplies the
 * account's room records, which are optionally narrowed to a given set of room ids. The remaining
 * records are kept when the term appears, ignoring case, in the room's name, location or
 * hierarchy.
 */
using Crestron.Utilities.SearchService;
using Crestron.Utilities.XIORoomServices.RoomLicensesHelpers.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Crestron.Utilities.XIORoomServices.RoomLicensesHelpers.SearchHelper
{
    public class AllSearch : ISearchOptions
    {
        /// <summary>
        /// This function retrieves the records based on the search criteria
        /// </summary>
        /// <param name="search"></param>
        /// <param name="accountGroups"></param>
        /// <param name="roomIds"></param>
        /// <returns></returns>
        public async Task<List<RoomServicesDetails_New>> GetRecordsBySearch(RoomsSearch search, List<IndexedGroupInfo> accountGroups, List<string> roomIds = null)
        {
            var filteredRoomDetails = new List<RoomServicesDetails_New>();
            // Lowercased once here so that each record can be compared case-insensitively; for
            // example "Conf" becomes "conf" and matches a RoomName of "Main Conference".
            var searchCriteria = search.SearchCriteria.ToLower();
            var accountRoomDetails = await RoomDetailsProcessor.GetRoomDetails(search.AccountId, accountGroups);

            if (accountRoomDetails != null && accountRoomDetails.Count > 0)
            {
                if (roomIds != null && roomIds.Count > 0)
                    accountRoomDetails = roomIds.Join(accountRoomDetails, room => room, ard => ard.RoomId.ToString(), (room, ard) => ard).ToList();

                // The PLINQ query has no AsOrdered, so the filtered list need not keep the input
                // order; RoomLocation and RoomHierarchy are null-checked, RoomName is not.
                filteredRoomDetails = accountRoomDetails.AsParallel().WithDegreeOfParallelism(Environment.ProcessorCount).Where(e => e.RoomName.ToLower().Contains(searchCriteria) ||
                                                        e.RoomLocation != null && e.RoomLocation.ToLower().Contains(searchCriteria) ||
                                                        e.RoomHierarchy != null && e.RoomHierarchy.ToLower().Contains(searchCriteria)).ToList();
            }

            // The result is an empty list when the account has no room records.
            return filteredRoomDetails;
        }
    }
}
