using Crestron.Utilities.CustomAuthorization.Models;
using Crestron.Utilities.Models;
using Crestron.Utilities.SearchService;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Crestron.Utilities.XIORoomServices.Helpers
{
    /// <summary>
    /// Class to validate and perform operations on Groups 
    /// </summary>
    public class GroupRequestValidations : IValidation, IAccountType
    {
        /// <summary>
        /// retrieves account based on id of resource
        /// </summary>
        /// <param name="foundItem">id of resource</param>
        /// <param name="key">search key</param>
        /// <returns></returns>
        public Account GetAccountById(object foundItem, string key = "")
        {
            if (foundItem == null)
                return null;
            return AccountType.GetAccountbyId(foundItem.ToString());
        }

        /// <summary>
        /// retrieves account Id based on key and value
        /// </summary>
        /// <param name="foundItem">id of resource</param>
        /// <param name="key">search key</param>
        /// <returns></returns>
        public string GetAccountIdByKey(object foundItem, string key = "")
        {
            // The unassociated-devices id is matched case-insensitively and has no owning group,
            // so no lookup is made.
            if (foundItem == null || foundItem.ToString().ToLower() == "unassociateddevices")
                return null;
            dynamic group = GetGroupById(key, foundItem.ToString());
            // Null when no group with this id exists in the accounts DB.
            return group != null ? group.AccountId.ToString() : null;
        }

        /// <summary>
        /// Retrieves all the rooms based on resource id and passed Services. This also filters rooms based on connected service availability
        /// </summary>
        /// <typeparam name="TFoundItem"></typeparam>
        /// <param name="services">Services array</param>
        /// <param name="foundItem">id of resource</param>
        /// <param name="key">search key</param>
        /// <returns></returns>
        public async Task<AuthorizedRoomServices> GetRoomsById<TFoundItem>(string[] services, TFoundItem foundItem, string key = "")
        {
            IndexedGroupsData totalAccountGroups = null;
            List<Room> rooms = new List<Room>();
            AuthorizedRoomServices authorizedRoomServices = new AuthorizedRoomServices { IsAuthorized = false, IsAccountInGracePeriod = false, AccountBillingType = Models.Account.AccountBillingType.Room, Rooms = null };
            try
            {
                // A null id or the unassociated-devices id gets the unauthorized default with
                // Rooms null.
                if (foundItem == null || foundItem.ToString().ToLower() == "unassociateddevices")
                    return authorizedRoomServices;
                // look up groups search index on Id
                IndexedGroupsData result = await RoomServicesDIResolver.SearchServiceHelper.GroupSearchService.GetGroupsById("Id", foundItem.ToString());
                // An index miss, either null or an empty list, falls back to the groups DB.
                if (result == null || result.Groups.Count == 0)
                    // if search index doesn't have it, check in the groups DB
                    result = this.GetGroupFromDBById(foundItem.ToString());
                // we just need to check the services of this specific Id. so no need to go thru each group
                if (result != null && result.Groups != null && result.Groups.Count == 1 && result.Groups[0].GroupType != null && result.Groups[0].GroupType == Crestron.Utilities.Models.Group.GroupType.Room.ToString())
                {
                    // group found. it is a room type. proceed for authorization
                    rooms = await GetRoomById(rooms, result.Groups[0], services, result.Groups[0].AccountId);
                    // If filtering removes the room, the result stays unauthorized with Rooms
                    // null.
                    if (rooms.Count > 0)
                    {
                        authorizedRoomServices.Rooms = rooms;
                        authorizedRoomServices.IsAuthorized = true;
                    }
                    // A room id is answered here, so it never reaches the account-wide lookup
                    // below.
                    return authorizedRoomServices;
                }
                // Reached when the id is not a single room group: the owning account is resolved
                // through the cached group, and all rooms beneath this group are then collected.
                string accountId = GetAccountIdByKey(foundItem.ToString(), key);
                if (!string.IsNullOrEmpty(accountId))
                {
                    totalAccountGroups = await RoomServicesDIResolver.SearchServiceHelper.GroupSearchService.GetGroupsByAccountId(accountId);
                    // Appends to the same rooms list, walking down from foundItem through every
                    // descendant group. Non-room groups are still descended into, so rooms nested
                    // under them are found. With A (parent X, Room), B (parent X, not a room) and
                    // C (parent B, Room), searching X yields [A, C].
                    GetGroupRooms(rooms, totalAccountGroups.Groups, foundItem.ToString());
                    authorizedRoomServices.Rooms = await AccountType.FilterRoomsByServices(services, rooms, accountId);
                    // Unlike the single-room branch, this path authorizes even when filtering
                    // leaves no rooms.
                    authorizedRoomServices.IsAuthorized = true;
                }
                else
                    RoomServicesDIResolver.Log.Write("RoomServiceHelper-Account Id is not found", accountId, "", "", "", "", "", "", "", "", "", null, Log.Severity.Warning, MessageDirection.NA);
                return authorizedRoomServices;
            }
            catch (Exception exc)
            {
                RoomServicesDIResolver.Log.Write("RoomServiceHelper-Exception in GetRoomsById-GroupRequestValidations " + exc.Message, "", "", "", "", "", "", "", "", "", "", null, Log.Severity.Error, MessageDirection.NA);
                RoomServicesDIResolver.Log.WriteException(exc, "", "", "", "", "", "", "", "", "", "", "", null, Log.Severity.Exception, MessageDirection.NA);
                // The error is rethrown after logging; the finally block still runs first.
                throw;
            }
            finally
            {
                // Only the search result's group list is emptied; rooms built from it keep their
                // own Id and Services references, so the returned Rooms are unaffected.
                if (totalAccountGroups != null && totalAccountGroups.Groups != null)
                    totalAccountGroups.Groups.Clear();
            }
        }

        /// <summary>
        /// Builds Room list based on resource id and services passed
        /// </summary>
        /// <param name="rooms">List of Rooms</param>
        /// <param name="Groups">List of Groups</param>
        /// <param name="foundItem">resource id</param>
        private void GetGroupRooms(List<Room> rooms, List<IndexedGroupInfo> Groups, string foundItem)
        {
            try
            {
                if (rooms == null)
                    rooms = new List<Room>();
                if (foundItem == null)
                    return;
                List<IndexedGroupInfo> foundGroupItem  =   Groups.Where(a => a.GroupParentId != null && a.GroupParentId ==foundItem).ToList();
                if (foundGroupItem == null || foundGroupItem.Count==0)
                    return;
                foreach (var item in foundGroupItem)
                {
                    if (item.GroupType != null && item.GroupType == Crestron.Utilities.Models.Group.GroupType.Room.ToString())
                        rooms.Add(new Room { RoomId = item.Id, Services = item.Services });
                    // Each room is added before its own descendants, so the list is in depth-first
                    // order. This assumes parent links form a tree; the recursion goes one call
                    // deeper per level.
                    GetGroupRooms(rooms, Groups, item.Id);
                }
            }
            catch (Exception exc)
            {
                RoomServicesDIResolver.Log.Write("RoomServiceHelper-Exception in GetGroupRooms-GroupRequestValidations " + exc.Message, "", "", "", "", "", "", "", "", "", "", null, Log.Severity.Error, MessageDirection.NA);
                RoomServicesDIResolver.Log.WriteException(exc, "", "", "", "", "", "", "", "", "", "", "", null, Log.Severity.Exception, MessageDirection.NA);
                throw;
            }
        }

        /// <summary>
        /// Builds Room list based on resource id and services passed
        /// </summary>
        /// <param name="rooms">List of Rooms</param>
        /// <param name="group">Group items</param>
        /// <param name="services">Service array</param>
        /// <param name="accountId">Account id</param>
        /// <returns></returns>
        private async Task<List<Room>> GetRoomById(List<Room> rooms, IndexedGroupInfo group, string[] services, string accountId)
        {
            // The group is appended to the caller's list, and the whole list is filtered, not just
            // this group.
            rooms.Add(new Room { RoomId = group.Id, Services = group.Services });
            return await AccountType.FilterRoomsByServices(services, rooms, accountId);
            
        }

        /// <summary>
        /// retrieves Group for the provided groupid from cached accounts DB
        /// </summary>
        /// <param name="key">searchkey</param>
        /// <param name="value">Search value</param>
        /// <returns></returns>
        private dynamic GetGroupById(string key, Object value)
        {
            if (value != null)
            {
                // One cache entry per group id; the query below runs only when the key is absent.
                var accountKey = String.Format("roomservices-accountdb-Groups-'{0}'", value);
                dynamic account = CacheProvider.CacheService("StaticCacheConnectionString").GetOrAddValue(accountKey, () =>
                {
                    // Backslashes are doubled before quotes are escaped, so the backslash added in
                    // front of each quote is not doubled again; a'b\ becomes a\'b\\.
                    var accountQuery = String.Format("select * from Groups g Where g.id ='{0}'", value.ToString().Replace("\\", "\\\\").Replace("'", "\\'"));
                    var deviceGroups = RoomServicesDIResolver.AccountDB.Get<dynamic>("Groups", accountQuery).ToList();
                    // Null when no row matches; only the first row is kept.
                    return deviceGroups.FirstOrDefault();

                });
                return account;
            }
            return null;
        }

        /// <summary>
        /// retrieves Group from groups DB
        /// </summary>
        /// <param name="groupId">group id</param>
        /// <returns></returns>
        private IndexedGroupsData GetGroupFromDBById(string groupId)
        {
            IndexedGroupsData result = null;
            try
            {
                dynamic group = GetGroupById("id", groupId);
                if (group != null)
                {
                    List<IndexedGroupInfo> lstIndexedGroupInfo = new List<IndexedGroupInfo>();
                    IndexedGroupInfo indexedGroupInfo = new IndexedGroupInfo
                    {
                        Id = group.id,
                        AccountId = group.AccountId,
                        GroupName = group.GroupName,
                        GroupParentId = group.GroupParentId,
                        GroupType = group.GroupType,
                        LastModified = group.LastModified,
                        Services = group.Services == null ? null : group.Services.ToObject<List<string>>(),
                        Type = group.Type,
                        GroupLocation = null
                    };
                    lstIndexedGroupInfo.Add(indexedGroupInfo);
                    result = new IndexedGroupsData( 0, lstIndexedGroupInfo);
                }
            }
            catch (Exception exc)
            {
                // Failures are logged and swallowed, so the caller sees null, the same as when no
                // group is found.
                RoomServicesDIResolver.Log.WriteException(exc, "", "", "", "", "", "", "", "", "", "", "", null, Log.Severity.Exception, MessageDirection.NA);
            }
            return result;
        }
    }
}
