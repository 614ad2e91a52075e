/*
 * Orders rooms by the expiration date of their Workplace Analytics license. Every input room is
 * left-joined, on RoomId as a string, to the account's license records of that type that carry a
 * room id. A new record is built per match holding just that one license entry. The records are
 * sorted by date in the requested direction and turned into a list through Newtonsoft.Json.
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
    /// Rooms lacking the license are kept, with a null expiration date.
    /// </summary>
    public class WorkplaceAnalyticsSort : ISortFilter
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
            //Get account room records with Workplace Analytics enabled
            var workplaceAnalysisServices = accountServices.Where(e => e.LicenseType == RoomServices.WorkplaceAnalytics.ToString() && e.RoomId != null);

            //Get all rooms with their Workplace Analytics expiration, if any, by doing a left outer join
            var sortedRoomRecords = from rs in roomServices
                                    join was in workplaceAnalysisServices
                                   on rs.RoomId.ToString() equals was.RoomId into lj
                                    from rd in lj.DefaultIfEmpty()
                                    select new RoomServicesDetails_New()
                                    {
                                        // The new record copies only these fields; any other
                                        // licenses on the input room are left out of Services.
                                        RoomId = rs.RoomId,
                                        RoomHierarchy = rs.RoomHierarchy,
                                        RoomLocation = rs.RoomLocation,
                                        RoomName = rs.RoomName,
                                        TopParentGroupName = rs.TopParentGroupName,
                                        Services = new List<LicenseInfo>()
                                        {
                                            new LicenseInfo
                                            {
                                                // A null rd gives a null date, which the default
                                                // comparer treats as smaller than any date:
                                                // unlicensed rooms lead ascending and trail
                                                // descending. Duplicate license rows for one room
                                                // duplicate that room.
                                                ExpirationDate = rd?.ExpirationDate,
                                                LicenseType = RoomServices.WorkplaceAnalytics.ToString()
                                            }
                                        }
                                    };

            // Only a case-insensitive "desc" reverses the order; a null or unrecognized value
            // falls back to ascending.
            var orderedRooms = sortCriteria?.ToLower() == "desc" ?
                sortedRoomRecords.OrderByDescending(e => e.Services[0].ExpirationDate) : sortedRoomRecords.OrderBy(e => e.Services[0].ExpirationDate);

            // The JSON round-trip runs the deferred query once and returns a List built from fresh
            // deserialized objects.
            List<RoomServicesDetails_New> result = JsonConvert.DeserializeObject<List<RoomServicesDetails_New>>(JsonConvert.SerializeObject(orderedRooms));
            // The sort is synchronous; the list is returned as an already completed task.
            return await Task.FromResult(result);
        }
    }
}
