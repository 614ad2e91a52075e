/*
 * Decides whether a request that names a device may use the requested room services. The device
 * record comes from a cached device-database query and its group from the search service, and the
 * account then filters that group's room by the requested services. Each lookup turns a missing
 * input or missing record into null or an unauthorized result. Failures in the search call are
 * logged and rethrown.
 */
using Crestron.Utilities.CustomAuthorization.Models;
using Crestron.Utilities.Models;
using Crestron.Utilities.SearchService;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Crestron.Utilities.XIORoomServices.Helpers
{
    public class DeviceRequestValidation : IValidation, IAccountType
    {
        public Crestron.Utilities.CustomAuthorization.Models.Account GetAccountById(object foundItem, string key = "")
        {
            if (foundItem == null)
                return null;

            // The found value itself is treated as the account id; key is ignored here.
            return AccountType.GetAccountbyId(foundItem.ToString());
        }

        public string GetAccountIdByKey(object foundItem, string key = "")
        {
            if (foundItem == null)
                return null;
            // The found value is a device cid, and the account id comes from its cached device
            // record.
            CachedDevice device = GetDeviceById(key, foundItem.ToString());
            return device != null ? device.AccountId.ToString() : null;
        }

        public async Task<AuthorizedRoomServices> GetRoomsById<TFoundItem>(string[] services, TFoundItem foundItem, string key = "")
        {
            // Starts as unauthorized with no rooms, so every early exit reports a denial rather
            // than a partial result.
            AuthorizedRoomServices authorizedRoomServices = new AuthorizedRoomServices
            {
                IsAuthorized = false,
                IsAccountInGracePeriod = false,
                AccountBillingType = Crestron.Utilities.Models.Account.AccountBillingType.Room,
                Rooms = null
            };

            if (foundItem == null)
                return authorizedRoomServices;

            CachedDevice device = GetDeviceById(key, foundItem.ToString());

            // A device needs both a group and an account to be checked; a device without either
            // falls through and stays unauthorized without logging.
            if (device != null && device.GroupId.HasValue && device.AccountId.HasValue) {
                IndexedGroupInfo room = await GetGroupById("Id", device.GroupId.ToString());
                if (room != null) {
                    var roomsForValidation = new System.Collections.Generic.List<Room>();
                    // Only the device's own group is checked, as a one-room list in the shape the
                    // account filter expects.
                    roomsForValidation.Add(new Room { RoomId = room.Id, Services = room.Services });
                    var roomsAfterFiltering = await AccountType.FilterRoomsByServices(services, roomsForValidation, device.AccountId.ToString());
                    // Authorization means at least one room survives the filter, so a null or
                    // empty result leaves the defaults in place.
                    if (roomsAfterFiltering != null && roomsAfterFiltering.Count > 0) {
                        authorizedRoomServices.IsAuthorized = true;
                        authorizedRoomServices.Rooms = roomsAfterFiltering;
                    }
                } else
                    RoomServicesDIResolver.Log.Write("Room not found for Device " + device.Cid + ", and Group Id:" + device.GroupId.ToString(), "", "", "", device.Cid, "", "", "", "", "", "", null, Log.Severity.Warning);
            }
            return authorizedRoomServices;
        }

        private CachedDevice GetDeviceById(string key, string value)
        {
            // The key only has to be non-empty; the lookup itself always queries by the device
            // cid.
            if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(value))
            {
                // The cache key holds only the cid, so every caller asking for the same device
                // shares one cached record.
                var cacheKey = "devicedb-Devices-'" + value + "'";
                return CacheProvider.CacheService("StaticCacheConnectionString").GetOrAddValue(cacheKey, () =>
                {
                    // The query reads only the cid, account, group and parent cid that the cached
                    // record needs.
                    var devicesQuery = "select d.cid, d.AccountId, d.GroupId, d.ParentInfo.ParentCid from Devices d Where d.cid ='" + EscapeQueryLiteral(value) + "'";
                    return RoomServicesDIResolver.DeviceDB.Get<CachedDevice>("Devices", devicesQuery).ToList().FirstOrDefault();
                });
            }
            return null;
        }

        private object GetGroupById(string groupId)
        {
            if (!string.IsNullOrEmpty(groupId))
            {
                var cacheKey = "roomservices-accountdb-Groups-'" + groupId + "'";
                var result = CacheProvider.CacheService("StaticCacheConnectionString").GetOrAddValue(cacheKey, () =>
                {
                    var groupsQuery = "select * from Groups g Where g.id ='" + EscapeQueryLiteral(groupId) + "'";
                    return RoomServicesDIResolver.AccountDB.Get<object>("Groups", groupsQuery).ToList().FirstOrDefault();
                });
                return result;
            }
            return null;
        }

        private static string EscapeQueryLiteral(string value)
        {
            // Backslashes are doubled before quotes are escaped, so the backslash added before a
            // quote is not doubled again; for example O'Brien becomes O\'Brien.
            return value.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        private async Task<IndexedGroupInfo> GetGroupById(string key, string value)
        {
            try
            {
                var result = await RoomServicesDIResolver.SearchServiceHelper.GroupSearchService.GetGroupsById(key, value);
               
                if (result != null && result.Groups != null)
                    return result.Groups.ToList().FirstOrDefault();
            }
            catch (System.Exception exc)
            {
                RoomServicesDIResolver.Log.Write("RoomServiceHelper - Exception in GetGroupById-" + nameof(DeviceRequestValidation) + " " + exc.Message, "", "", "", "", "", "", "", "", "", "", null, Log.Severity.Error);
                RoomServicesDIResolver.Log.WriteException(exc);
                // After the error is logged the exception is rethrown, so the caller's request
                // fails instead of seeing a missing room.
                throw;
            }
            return null;
        }
    }
}
