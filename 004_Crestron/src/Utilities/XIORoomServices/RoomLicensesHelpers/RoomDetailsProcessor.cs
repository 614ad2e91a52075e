/*
 * Builds, and caches per account, a list of the account's room groups, giving each room's location
 * text, full hierarchy and top-level group name. GetRoomDetails returns the cached list when one
 * exists; otherwise ProcessRoomDetails builds the list from the supplied groups and GetRoomDetails
 * stores it. ProcessRoomDetails handles room-type groups in parallel, and GetRoomLocation walks
 * each room's parent chain through the same group list to produce the path strings.
 */
namespace Crestron.Utilities.XIORoomServices.RoomLicensesHelpers
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net.Http;
    using System.Threading.Tasks;

    using Newtonsoft.Json;

    using Crestron.Utilities.Models.Group;
    using Crestron.Utilities.SearchService;
    using Crestron.Utilities.XIORoomServices.RoomLicensesHelpers.Models;

    public class RoomDetailsProcessor
    {

        /// <summary>
        /// To get Room Details List
        /// </summary>
        /// <param name="accountId"></param>
        /// <param name="accountGroups"></param>
        /// <returns></returns>
        /// 
        public static async Task<List<RoomServicesDetails_New>> GetRoomDetails(string accountId,  List<IndexedGroupInfo> accountGroups)
        {
            await Task.Delay(1);
            // The cache key holds only the account id, so a hit ignores the accountGroups
            // argument; any non-null cached value, including an empty list, counts as a hit.
            var cacheKey = "accountdb-RoomServicesModel-" + accountId;
            List<RoomServicesDetails_New> roomServicesDetails = CacheProvider.CacheService("StaticCacheConnectionString").GetValue<List<RoomServicesDetails_New>>(cacheKey);
            if (roomServicesDetails == null)
            {
                roomServicesDetails = await ProcessRoomDetails(accountGroups);
                CacheProvider.CacheService("StaticCacheConnectionString").AddOrUpdate(cacheKey, roomServicesDetails);
            }

            return roomServicesDetails;

        }
        /// <summary>
        /// To process and convert room details from the account groups
        /// </summary>
        /// 
        /// <param name="accountGroups"></param>
        /// <returns></returns>
        private static async Task<List<RoomServicesDetails_New>> ProcessRoomDetails(List<IndexedGroupInfo> accountGroups)
        {

            // A ConcurrentBag is used because the per-room callback may run on several threads at
            // once; as a result, the order of the returned list need not match accountGroups.
            ConcurrentBag<RoomServicesDetails_New> roomServicesDetails = new ConcurrentBag<RoomServicesDetails_New>();

            var filteredRooms = accountGroups.AsParallel().WithDegreeOfParallelism(Environment.ProcessorCount)
                .Where(e => e.GroupType == GroupType.Room.ToString());
            await filteredRooms.ForEachAsync(room =>
            {
                var RoomLocation = string.Empty;
                var HierarchyPath = string.Empty;
                var topLevelGroupName = string.Empty;

                // A room with no parent gets a null location and hierarchy, and an empty top-level
                // name.
                if (string.IsNullOrEmpty(room.GroupParentId))
                {
                    HierarchyPath = null;
                    RoomLocation = null;
                }
                else
                {
                    var roomDetails = GetRoomLocation(accountGroups, room.GroupName, room.GroupParentId);
                   
                    RoomLocation = roomDetails.Item1;
                    HierarchyPath = roomDetails.Item2;
                    topLevelGroupName = roomDetails.Item3;
                }
                // Guid.Parse throws if the group id is not a GUID; Services is left null here.
                roomServicesDetails.Add(new RoomServicesDetails_New { RoomId = Guid.Parse(room.Id), RoomName = room.GroupName, Services = null, RoomLocation = RoomLocation, RoomHierarchy = HierarchyPath, TopParentGroupName = topLevelGroupName});
                }); 
            
            return roomServicesDetails.ToList();
        }

        /// <summary>
        /// To Get Room location and Room heirarchy
        /// </summary>
        /// <param name="accountGroups"></param>
        /// <param name="roomName"></param>
        /// <param name="roomParentId"></param>
        /// <returns></returns>
        static Tuple<string,string,string> GetRoomLocation(List<IndexedGroupInfo> accountGroups, string roomName, string roomParentId)
        {
            // Collects group names from the immediate parent upward, stopping when a parent id
            // matches no group in the list or a group has no parent id.
            List<string> locationPaths = new List<string>();
            IndexedGroupInfo roomGroup = null;
            do
            {

                roomGroup = accountGroups
                           .Where(e => e.Id == roomParentId).FirstOrDefault();
                if (roomGroup != null)
                {
                    locationPaths.Add(roomGroup.GroupName);
                    roomParentId = (roomGroup.GroupParentId is null) ? null : roomGroup.GroupParentId;

                }

            } while (roomGroup != null && !string.IsNullOrEmpty(roomParentId));
            // Reversed so that the path reads from the top-level group down to the direct parent.
            locationPaths.Reverse();

            string roomLocation = null;
            string roomHierarchy = null;

            // With more than two ancestors the location is shortened: Campus, Building, Floor
            // gives "Campus>...>Floor" and the hierarchy "Campus>Building>Floor>RoomName". With
            // one or two ancestors, such as Building, Floor, the location is "Building>Floor" and
            // the hierarchy stays null.
            if (locationPaths.Count > 2)
            {
                List<string> formattedLocationPath = new List<string> { locationPaths.First(), "...", locationPaths.Last() };
                roomLocation = string.Join(">", formattedLocationPath);
                locationPaths.Add(roomName);
                roomHierarchy = string.Join(">", locationPaths);
            }
            else
            {
                // If the first parent id matches no group, locationPaths is empty and the location
                // becomes an empty string.
                roomLocation = string.Join(">", locationPaths);
            }
            // The top-level name is the first ancestor; appending roomName above does not change
            // it.
            var topLevelGroupName = locationPaths.Count > 0 ? locationPaths.First() : string.Empty;

            return Tuple.Create(roomLocation, roomHierarchy, topLevelGroupName);
        }


    }
}
