/*
 * Static helpers that decide which rooms and accounts hold the licenses they need. Accounts are
 * loaded from the account database through a shared cache. Licenses are read through the shared
 * SearchServiceHelper's AccountServicesSearchService, and room counts through its
 * GroupSearchService. The validation methods combine the grace period stored on the account with
 * counts of Endpoint Management (EMS) licenses and rooms to allow or refuse room creation and
 * login.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Crestron.Utilities.CustomAuthorization.Models;
using Crestron.Utilities.Models;
using Crestron.Utilities.SearchService;
using Crestron.Utilities.XIORoomServices.RoomLicensesHelpers.Models;
using Microsoft.Azure.KeyVault.Models;
using Newtonsoft.Json.Linq;
using Crestron.Utilities.Models.Group;
using Account = Crestron.Utilities.CustomAuthorization.Models.Account;

namespace Crestron.Utilities.XIORoomServices.Helpers
{
    public class AccountType
    {
        /// <summary>
        /// One helper instance is shared by all the static methods.
        /// </summary>
        private static readonly SearchServiceHelper searchServiceHelper = new SearchServiceHelper();

        /// <summary>
        /// Looks up one account by id, caching the result under a key that holds the id as given.
        /// The query runs only when the key is absent. It returns the first matching document, or
        /// null when none matches.
        /// </summary>
        public static Account GetAccountbyId(object accountId)
        {
            var key = $"roomservices-accountdb-Accounts-'{accountId}'";
            var account = CacheProvider.CacheService("StaticCacheConnectionString").GetOrAddValue(key, () =>
            {
                // Backslashes are doubled before quotes are escaped. If the order were reversed,
                // the backslash added for a quote would itself be doubled. A null id leaves the
                // value null.
                var safeAccountId = accountId?.ToString().Replace("\\", "\\\\").Replace("'", "\\'");
                var spquery = $"select * from Accounts g Where g.id ='{safeAccountId}'";
                var accountResult = RoomServicesDIResolver.AccountDB.Get<Account>("Accounts", spquery).ToList();
                var accountDetails = accountResult.FirstOrDefault();
                return accountDetails;
            });
            return account;
        }

        /// <summary>
        /// Gets every EMS license record of an account, since no paging is set and
        /// GetAccountServices loads all matches. Status is not set, so Deleted records are left
        /// out. Guid.Parse throws FormatException when the id is not a GUID.
        /// </summary>
        public static async Task<IndexedAccountServicesData> GetAccountServicesbyId(dynamic accountId, bool? getOnlyActiveLicenses = null)
        {
            AccountServicesSearch accountServicesSearch = new AccountServicesSearch()
            {
                AccountId = Guid.Parse(accountId),
                LicenseType = Crestron.Utilities.Models.Account.RoomServices.EndpointManagement.ToString(),
                GetOnlyActiveLicenses = getOnlyActiveLicenses

            };
            var indexData = await searchServiceHelper.AccountServicesSearchService.GetAccountServices(accountServicesSearch);
            return indexData;
        }

        /// <summary>
        /// Keeps only rooms that have an added, active EMS license and at least one added, active
        /// license of a requested type. Each kept room is rebuilt with only its RoomId and the
        /// matching license types. For example, rooms R1 and R2, an EMS license on R1 only, and
        /// requested type X licensed on both give one room: R1 with Services [X]. Null or empty
        /// input gives an empty list.
        /// </summary>
        public static async Task<List<Room>> FilterRoomsByServices(string[] services, List<Room> rooms, string accountId)
        {
            // A ConcurrentBag lets the ForEachAsync delegate add rooms. The order of the returned
            // list is not tied to the input order.
            ConcurrentBag<Room> filterRooms = new ConcurrentBag<Room>();
            if (rooms != null && rooms.Count() > 0)
            {
                var roomIds = rooms.Select(e => e.RoomId).Distinct();
                var roomIdsString = string.Join(",", roomIds);

                AccountServicesSearch emsAccountServicesSearch = new AccountServicesSearch()
                {
                    AccountId = Guid.Parse(accountId),
                    LicenseType = Crestron.Utilities.Models.Account.RoomServices.EndpointManagement.ToString(),
                    RoomIds = roomIdsString,
                    Status = LicenseStatus.Added.ToString(),
                    GetOnlyActiveLicenses = true
                };
                var emsIndexData = await searchServiceHelper.AccountServicesSearchService.GetAccountServices(emsAccountServicesSearch);

                if (emsIndexData == null || emsIndexData.TotalAccountServices > 0)
                {
                    List<IndexedAccountServicesInfo> roomLicensesIndexData = new List<IndexedAccountServicesInfo>();

                    // There is one index query per requested type. The results are merged, so a
                    // room can list several types.
                    foreach (var service in services)
                    {
                        AccountServicesSearch accountServicesSearch = new AccountServicesSearch()
                        {
                            AccountId = Guid.Parse(accountId),
                            LicenseType = service,
                            RoomIds = roomIdsString,
                            Status = LicenseStatus.Added.ToString(),
                            GetOnlyActiveLicenses = true
                        };
                        var indexData = await searchServiceHelper.AccountServicesSearchService.GetAccountServices(accountServicesSearch);
                        if (indexData != null && indexData.TotalAccountServices > 0)
                            roomLicensesIndexData.AddRange(indexData.AccountServices);
                    }

                    //Filter rooms and services
                    if (roomLicensesIndexData.Count > 0 && emsIndexData.TotalAccountServices > 0)
                    {
                        await roomIds.ForEachAsync(roomId =>
                        {
                            var emsLicensePerRoom = emsIndexData.AccountServices.Where(e => e.RoomId == roomId).FirstOrDefault();
                            if (emsLicensePerRoom != null)
                            {
                                // Uses LicenseType values from the license records, not the
                                // requested strings, and keeps duplicates if a room holds two
                                // licenses of one type.
                                var roomServices = roomLicensesIndexData.Where(e => e.RoomId == roomId).Select(i => i.LicenseType).ToList();
                                if (roomServices.Count > 0)
                                    filterRooms.Add(new Room { RoomId = roomId, Services = roomServices });
                            }
                        });
                    }
                }
            }
            return (filterRooms).ToList();
        }

        /// <summary>
        /// Allows room creation when the account exists and has active EMS licenses, at least one
        /// with status Available. Otherwise it allows creation only while the account's grace
        /// period runs through today (UTC). An empty id or an unknown account gives false.
        /// </summary>
        public static async Task<bool> EMSValidationForRoomCreation(string accountId)
        {
            bool isEMSCountValid = false;

            if (!string.IsNullOrEmpty(accountId))
            {
                var account = GetAccountbyId(accountId);
                if (account != null)
                {
                    var accountServices = await GetAccountServicesbyId(accountId, true);
                    int totalEMSCount = 0;
                    int licenseAvailableCount = 0;
                    if (accountServices != null)
                    {
                        totalEMSCount = accountServices.TotalAccountServices;
                        licenseAvailableCount = accountServices.AccountServices.Where(i => i.Status == LicenseStatus.Available.ToString()).Count();
                    }

                    if (totalEMSCount > 0 && licenseAvailableCount > 0)
                    { //Adding room with license
                        isEMSCountValid = true;
                    }
                    else
                    {
                        //Check Account is in grace period-If yes add room to account
                        var gracePeriodExpirationDate = account.GracePeriodExpirationDate != null ? account.GracePeriodExpirationDate : null;
                        // Compares dates only, so the grace period counts as running on its last
                        // day.
                        if (gracePeriodExpirationDate != null && (gracePeriodExpirationDate.Value.Date).CompareTo(DateTime.UtcNow.Date) >= 0)
                            isEMSCountValid = true;
                    }
                }
            }
            return isEMSCountValid;
        }

        /// <summary>
        /// Returns (valid, count). An account whose grace period runs through today is valid at
        /// once. Otherwise, including when the account is not found, it checks the licenses of all
        /// the account's rooms. The second value is returned as null.
        /// </summary>
        public static async Task<Tuple<bool, int?>> EMSValidationForAccountLogin(string accountId)
        { //EMS Count Validation
            bool isEMSCountValid = false;
            int? totalEMSCount = null;

            //EMS + Rooms Count validation
            if (!string.IsNullOrEmpty(accountId))
            {
                var account = GetAccountbyId(accountId);
                if (account != null)
                {
                    //Check Account is in grace period
                    var gracePeriodExpirationDate = account.GracePeriodExpirationDate != null ? account.GracePeriodExpirationDate : null;
                    if (gracePeriodExpirationDate != null && (gracePeriodExpirationDate.Value.Date).CompareTo(DateTime.UtcNow.Date) >= 0)
                    {
                        isEMSCountValid = true;
                        return Tuple.Create(isEMSCountValid, totalEMSCount);
                    }
                }

                //Get Rooms count for the account
                var accountRooms = await searchServiceHelper.GroupSearchService.GetGroupsByAccountId(accountId, GroupType.Room.ToString());
                var totalRoomIds = accountRooms.Groups.Select(e => e.Id);
                // With no rooms this string is empty, so BuildSearchCriteria adds no room filter
                // and both counts cover every added license of the account.
                var roomIdsString = string.Join(",", totalRoomIds.ToList());

                AccountServicesSearch expiredAccountServicesSearch = new AccountServicesSearch()
                {
                    AccountId = Guid.Parse(accountId),
                    RoomIds = roomIdsString,
                    Status = LicenseStatus.Added.ToString()
                };
                // Counts added licenses of every type on these rooms that expired before today
                // (UTC).
                var expiredLicensesCount = await searchServiceHelper.AccountServicesSearchService.GetAccountServicesCount(expiredAccountServicesSearch, true);
                AccountServicesSearch allLicensesAccountServicesSearch = new AccountServicesSearch()
                {
                    AccountId = Guid.Parse(accountId),
                    RoomIds = roomIdsString,
                    Status = LicenseStatus.Added.ToString()
                };
                var totalLicensesCount = await searchServiceHelper.AccountServicesSearchService.GetAccountServicesCount(allLicensesAccountServicesSearch);
                //Check EMS count is equal or greater than rooms count
                if (expiredLicensesCount > 0 || (accountRooms.TotalGroups * 3 != totalLicensesCount))
                {
                    isEMSCountValid = false;
                    RoomServicesDIResolver.Log.Write($"Total License count - {totalLicensesCount} && Rooms count - {accountRooms.TotalGroups}. Expired license found - {expiredLicensesCount > 0}", accountId, "", "", "", "", "", "", "", "", "", null, Log.Severity.Warning);
                }
                else
                    isEMSCountValid = true;
            }

            return Tuple.Create(isEMSCountValid, totalEMSCount);
        }

        /// <summary>
        /// Counts every non-deleted EMS license of the account, expired or not, against the number
        /// of room groups. For example, 5 licenses and 5 rooms pass. 4 licenses and 5 rooms, or 0
        /// licenses, fail and are logged.
        /// </summary>
        public static async Task<bool> EMSCountValidationAfterGracePeriod(string accountId)
        {
            bool IsEMSCountValid = false;
            if (!string.IsNullOrEmpty(accountId))
            {
                var accountServices = await GetAccountServicesbyId(accountId);
                int totalEMSCount = accountServices != null ? accountServices.TotalAccountServices : 0;
                long RoomsInUseCount = await searchServiceHelper.GroupSearchService.GetGroupsCount(accountId, GroupType.Room.ToString());
                if (totalEMSCount == 0 || totalEMSCount < RoomsInUseCount)
                    RoomServicesDIResolver.Log.Write($"RoomServiceHelper-EMS count is InValid-Total EMS-{totalEMSCount} and Rooms count {RoomsInUseCount}", accountId);
                else
                    IsEMSCountValid = true;
            }
            return IsEMSCountValid;
        }
    }
}
