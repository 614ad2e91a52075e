/*
 * Orders rooms by the expiration date of their EndpointManagement license. Each room is
 * left-joined to that license's entries by RoomId string. Each resulting room copy carries exactly
 * one Services entry for that type. The sort direction is descending only for "desc" in any case
 * and ascending otherwise.
 */
using Crestron.Utilities.Models;
using Crestron.Utilities.Models.Account;
using Crestron.Utilities.SearchService;
using Crestron.Utilities.XIORoomServices.RoomLicensesHelpers.Models;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Crestron.Utilities.XIORoomServices.RoomLicensesHelpers.SortHelper
{
    public class EndpointManagementSort : ISortFilter
    {
        public async Task<List<RoomServicesDetails_New>> SortRecords(List<RoomServicesDetails_New> roomServices, List<IndexedAccountServicesInfo> accountServices, string sortCriteria)
        {
            var emsServices = accountServices.Where(e => e.LicenseType == RoomServices.EndpointManagement.ToString() && null != e.RoomId);
            // The group join with DefaultIfEmpty keeps rooms that have no such license. A room
            // with several matching entries appears once per entry.
            var sortedRoomRecords = roomServices.GroupJoin(
                            emsServices,
                            rs => rs.RoomId.ToString(),
                            ems => ems.RoomId,
                            (rs, lj) => new { rs, lj })
                        .SelectMany(a => a.lj.DefaultIfEmpty(), (rs, rd) => new RoomServicesDetails_New
                        {
                            RoomId = rs.rs.RoomId,
                            RoomHierarchy = rs.rs.RoomHierarchy,
                            RoomLocation = rs.rs.RoomLocation,
                            RoomName = rs.rs.RoomName,
                            TopParentGroupName = rs.rs.TopParentGroupName,
                            Services = new List<LicenseInfo> { new LicenseInfo
                            {
                                // This is null for unlicensed rooms. Null dates sort first in
                                // ascending order and last in descending order.
                                ExpirationDate = rd?.ExpirationDate,
                                LicenseType = RoomServices.EndpointManagement.ToString()
                            }}
                        });
            var orderedRooms = sortCriteria?.ToLower() == "desc"
                            ? sortedRoomRecords.OrderByDescending(e => e.Services[0].ExpirationDate)
                            : sortedRoomRecords.OrderBy(e => e.Services[0].ExpirationDate);

            // Serializing and deserializing runs the deferred query and yields a separate list of
            // new objects.
            var result = JsonConvert.DeserializeObject<List<RoomServicesDetails_New>>(JsonConvert.SerializeObject(orderedRooms));
            return await Task.FromResult(result);
        }
    }
}
