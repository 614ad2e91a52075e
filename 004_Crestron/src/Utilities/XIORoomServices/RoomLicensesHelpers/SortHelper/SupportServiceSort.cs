/*
 * Sorts rooms by their Support Service license expiration. Each room is left-joined to the
 * account's Support Service license records, which are matched on RoomId compared as a string.
 * Each room is rebuilt as a copy whose Services list holds only that one license, with a null date
 * if none was found. The copies are then ordered by that date and materialized through a JSON
 * round-trip.
 */
using Crestron.Utilities.Models.Account;
using Crestron.Utilities.SearchService;
using Crestron.Utilities.XIORoomServices.RoomLicensesHelpers.Models;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Crestron.Utilities.XIORoomServices.RoomLicensesHelpers.SortHelper
{
    /// <summary>
    /// Rooms without a matching license still appear in the result, because the join keeps every
    /// room.
    /// </summary>
    public class SupportServiceSort : ISortFilter
    {
        /// <summary>
        /// This function sorts records based on license expiration date
        /// </summary>
        /// <param name="roomServices"></param>
        /// <param name="accountServices"></param>
        /// <param name="sortCriteria"></param>
        /// <returns></returns>
        public async Task<List<RoomServicesDetails_New>> SortRecords(List<RoomServicesDetails_New> roomServices, List<IndexedAccountServicesInfo> accountServices, string sortCriteria)
        {
            //Get account room records with Support Service enabled
            var supportServices = accountServices.Where(e => e.LicenseType == RoomServices.SupportService.ToString() && e.RoomId != null);

            //Get all rooms with their Support Service expiration, if any, by doing a left outer join
            var sortedRoomRecords = from rs in roomServices
                                    join ss in supportServices
                                   on rs.RoomId.ToString() equals ss.RoomId into lj
                                    from rd in lj.DefaultIfEmpty()
                                    select new RoomServicesDetails_New()
                                    {
                                        // Only these room fields are copied, so the output's
                                        // Services replaces whatever licenses the input room
                                        // carried.
                                        RoomId = rs.RoomId,
                                        RoomHierarchy = rs.RoomHierarchy,
                                        RoomLocation = rs.RoomLocation,
                                        RoomName = rs.RoomName,
                                        TopParentGroupName = rs.TopParentGroupName,
                                        Services = new List<LicenseInfo>()
                                        {
                                            new LicenseInfo
                                            {
                                                // When a room has no license, rd is null and so is
                                                // the date; the default comparer puts null before
                                                // any value, so such rooms come first ascending and
                                                // last descending. A room with two matching license
                                                // records produces two output rows.
                                                ExpirationDate = rd?.ExpirationDate,
                                                LicenseType = RoomServices.SupportService.ToString()
                                            }
                                        }
                                    };

            // Only "desc", in any case, sorts descending; null, empty or any other value sorts
            // ascending. The query stays deferred until it is enumerated below.
            var orderedRooms = sortCriteria?.ToLower() == "desc" ?
                sortedRoomRecords.OrderByDescending(e => e.Services[0].ExpirationDate) : sortedRoomRecords.OrderBy(e => e.Services[0].ExpirationDate);

            // Serializing enumerates the join and sort once, and deserializing produces a new List
            // of new objects.
            List<RoomServicesDetails_New> result = JsonConvert.DeserializeObject<List<RoomServicesDetails_New>>(JsonConvert.SerializeObject(orderedRooms));
            // No asynchronous work happens; the finished list is wrapped in a completed task.
            return await Task.FromResult(result);
        }
    }
}
