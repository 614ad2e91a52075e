/*
 * Attaches per-room license lists to room records and builds per-license-type counts of expired
 * and unlicensed rooms from indexed account service entries. Rooms and service entries are matched
 * by comparing the room Guid's string form with the entry's RoomId string. After grouping, both
 * counting methods take the type names from GetAccountServicesTypes and add an entry for each name
 * that no group produced. A separate helper returns a user record through a cache keyed on the
 * user id, running a database query when the cache needs a value.
 */
using Crestron.Component.Models;
using Crestron.Utilities.Models;
using Crestron.Utilities.Models.Account;
using Crestron.Utilities.SearchService;
using Crestron.Utilities.XIORoomServices.RoomLicensesHelpers.Models;
using Crestron.Utilities.XIORoomServices.RoomLicensesHelpers.SortHelper;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Threading.Tasks;

namespace Crestron.Utilities.XIORoomServices.RoomLicensesHelpers
{
    public class RoomLicensesProcessor
    {
        /// <summary>
        /// Fills Services on each room in place, so the caller's room objects are changed. If
        /// accountServices is null or empty, or there are no rooms, the list comes back unchanged.
        /// </summary>
        public static async Task<List<RoomServicesDetails_New>> ProcessRoomLicenses(List<IndexedAccountServicesInfo> accountServices, List<RoomServicesDetails_New> roomServicesDetails)
        {
            if (null != accountServices && accountServices.Count > 0 && roomServicesDetails.Count > 0)
            {
                // This names the same list, not a copy, so the rooms filled in below are the ones
                // joined back afterwards.
                List<RoomServicesDetails_New> rsdWithServices = roomServicesDetails;
                await EnumerableAsyncTasks.ForEachAsync(rsdWithServices, room =>
                {
                    // A room with no matching service entry gets an empty list, not null.
                    List<LicenseInfo> licenses = accountServices.Where(e => e.RoomId == room.RoomId.ToString())
                           .Select(i => new LicenseInfo
                           {
                               LicenseType = i.LicenseType,
                               ExpirationDate = i.ExpirationDate,
                           }).ToList();
                    room.Services = licenses;
                });

                // Joins the list with itself on RoomId and keeps the right-hand element of each
                // pair.
                roomServicesDetails = roomServicesDetails.Join(rsdWithServices,
                                                             rsd => rsd.RoomId,
                                                             rsds => rsds.RoomId,
                                                             (rsd, rsds) => rsds).ToList();
            }

            return roomServicesDetails;
        }

        /// <summary>
        /// Counts rooms per license type whose license was added and has expired by today's UTC
        /// date. If accountServices is null or empty, the result stays null rather than an empty
        /// list.
        /// </summary>
        public static async Task<List<ExpiredLicenseRoomsModel>> CalculateRoomsWithExpiredLicenses(List<IndexedAccountServicesInfo> accountServices, Guid accountId)
        {
            List<ExpiredLicenseRoomsModel> expiredLicenseRooms = null;

            if (null != accountServices && accountServices.Count > 0)
            {
                var services = accountServices.Where(e => null != e.RoomId
                                                && e.Status == LicenseStatus.Added.ToString()
                                                && e.ExpirationDate <= DateTime.UtcNow.Date);

                expiredLicenseRooms = services.GroupBy(x => x.LicenseType).Select(
                     lic => new ExpiredLicenseRoomsModel
                     {
                         Name = lic.Key,
                         TotalCount = lic.Count(),
                     }).ToList();

                // Types with no expired entries are added with a count of zero. For example, two
                // expired EndpointManagement entries give EndpointManagement 2, SupportService 0
                // and WorkplaceAnalytics 0. The order of the padded entries comes from the bag and
                // is not fixed.
                List<string> accountServicesTypes = await GetAccountServicesTypes(accountId);

                var expiredLicRoomsForRemainingTypes = new ConcurrentBag<ExpiredLicenseRoomsModel>();

                await EnumerableAsyncTasks.ForEachAsync(accountServicesTypes, asType =>
                {
                    if (!expiredLicenseRooms.Any(e => e.Name == asType))
                        expiredLicRoomsForRemainingTypes.Add(new ExpiredLicenseRoomsModel
                        {
                            Name = asType,
                            TotalCount = 0
                        });
                });

                expiredLicenseRooms.AddRange(expiredLicRoomsForRemainingTypes);
            }



            return await Task.FromResult(expiredLicenseRooms);
        }

        /// <summary>
        /// Each type's unlicensed count is totalRooms minus the service entries of that type tied
        /// to the given room ids. For example, totalRooms 10 with three SupportService entries
        /// gives 7. The subtraction counts entries, not distinct rooms.
        /// </summary>
        public static async Task<List<UnlicensedRoomsModel>> CalculateUnlicensedRooms(IEnumerable<Guid> roomIds, List<IndexedAccountServicesInfo> accountServices, int totalRooms, Guid accountId)
        {
            List<UnlicensedRoomsModel> unLicensedRooms = new List<UnlicensedRoomsModel>();
            // Every known type missing from the groups, or every type when accountServices is
            // empty, gets the full totalRooms as its count.
            List<string> accountServicesTypes = await GetAccountServicesTypes(accountId);
            var unlicensedRoomsForRemainingTypes = new ConcurrentBag<UnlicensedRoomsModel>();

            if (null != accountServices && accountServices.Count > 0)
            {
                IEnumerable<IndexedAccountServicesInfo> services = accountServices
                                .Join(roomIds, accSer => accSer.RoomId, roomId => roomId.ToString(), (accSer, roomId) => accSer);

                unLicensedRooms =  services.GroupBy(x => x.LicenseType).Select(
                    lic => new UnlicensedRoomsModel
                    {
                        Name = lic.Key,
                        TotalCount = totalRooms - lic.Count(),

                    }).ToList();
            }

            await EnumerableAsyncTasks.ForEachAsync(accountServicesTypes, asType => {
                if (!unLicensedRooms.Any(e => e.Name == asType))
                    unlicensedRoomsForRemainingTypes.Add(new UnlicensedRoomsModel
                    {
                        Name = asType,
                        TotalCount = totalRooms
                    });
            });
            unLicensedRooms.AddRange(unlicensedRoomsForRemainingTypes);
            return await Task.FromResult(unLicensedRooms);
        }

        /// <summary>
        /// The list is fixed and does not depend on accountId.
        /// </summary>
        public static async Task<List<string>> GetAccountServicesTypes(Guid accountId)
        {
            var accountServicesTypes = new List<string>() {
                                            RoomServices.EndpointManagement.ToString(),
                                            RoomServices.SupportService.ToString(),
                                            RoomServices.WorkplaceAnalytics.ToString()
                                            };

            return await Task.FromResult(accountServicesTypes);
        }
    }

    public class UserHelper
    {
        public static object GetUser(string userId)
        {
            // The cache key keeps the id's original case, while the query compares lowercased ids.
            string cosmosDBusrKey = "userdb-Users-'" + userId + "'";
            var ret = CacheProvider.CacheService("StaticCacheConnectionString").GetOrAddValue(cosmosDBusrKey, () => {
                // Backslashes are doubled before quotes are escaped. In the other order, the
                // backslash added before each quote would be doubled again.
                string safeUserId = userId.ToLower().Replace("\\", "\\\\").Replace("'", "\\'");
                string query = "SELECT * FROM Users u WHERE lower(u.id)='" + safeUserId + "'";
                // The first matching user is returned, or null if none matches.
                Crestron.Component.Models.HydrogenUser user = CrestronAuthorizeDIResolver.UserDB.Get<Crestron.Component.Models.HydrogenUser>("Users", query).ToList().FirstOrDefault();
                return user;
            });
            return ret;
        }
    }
}
