/*
 * Decides whether a request may use room services by finding the account it belongs to and
 * checking that account's billing state. AccountBillingTypeValidation lets hot-desk devices
 * through first. Otherwise it gets an account id from GetAccountId, loads the account and applies
 * billing-type rules, and Room accounts pass only within their grace period. GetRoomsById
 * separately lists an account's room groups and keeps only those that offer the requested
 * services. Both results start unauthorized and are switched to authorized only on a passing path.
 */
using Crestron.Utilities.CustomAuthorization.Models;
using Crestron.Utilities.Models;
using Crestron.Utilities.SearchService;
using Crestron.Utilities.XIORoomServices.Helpers.HotDesk;
using Microsoft.Azure.Documents;
using Microsoft.Azure.KeyVault;
using Microsoft.Azure.KeyVault.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;

namespace Crestron.Utilities.XIORoomServices.Helpers
{
    /// <summary>
    /// Implements both IValidation and IAccountType, so it can also act as an account-type resolver
    /// whose found item is already the account id.
    /// </summary>
    public class AccountRequestValidation : IValidation, IAccountType
    {
        /// <summary>
        /// Payload key that EvaluatePayload looks up in the second step of GetAccountId.
        /// </summary>
        private readonly string accountIdPropertyName = "AccountId";
        private readonly HotDeskHelper _hotDeskHelper = new HotDeskHelper();

        public AuthorizedRoomServices AccountBillingTypeValidation(Dictionary<string[], object> inputParameters)
        {
            // Defaults to unauthorized Device billing with no rooms, so any return that changes
            // nothing is a denial.
            AuthorizedRoomServices authorizedRoomServices = new AuthorizedRoomServices { IsAuthorized = false, IsAccountInGracePeriod= false, AccountBillingType = Models.Account.AccountBillingType.Device, Rooms = null };
            try
            {
                // Hot-desk devices are authorized before any account lookup, so they need no
                // account id.
                if(_hotDeskHelper.IsHotDeskDevice(inputParameters))
                {
                    authorizedRoomServices.IsAuthorized = true;
                    return authorizedRoomServices ;
                }
               
                // If no id is found, the method returns the unauthorized default without throwing.
                var accountId = GetAccountId(inputParameters);
                if (!string.IsNullOrEmpty(accountId))
                {
                    var account = GetAccountById(accountId);
                    if (account != null)
                    {
                        // Only non-Room accounts are rejected for being inactive or expired.
                        // Expiry compares whole UTC dates, so an account that expires today still
                        // passes and fails only from the next day. A null ExpirationDate counts as
                        // not expired.
                        if(account.BillingType != Models.Account.AccountBillingType.Room &&
                            (!account.IsActive || 
                            (account.ExpirationDate != null && ((DateTime)account.ExpirationDate).Date.CompareTo(DateTime.UtcNow.Date) < 0)))
                        {
                            RoomServicesDIResolver.Log.Write("RoomServiceHelper-Account is InActive/Expired " + JsonConvert.SerializeObject(account), accountId,"","","","","","","","", "", null, Log.Severity.Warning, MessageDirection.NA);
                            return authorizedRoomServices;
                        }
                        // Device accounts are authorized outright and Room accounts depend on the
                        // grace period. Any other billing type matches neither case and stays
                        // unauthorized.
                        switch (account.BillingType)
                        {
                            case Models.Account.AccountBillingType.Device:
                                authorizedRoomServices.IsAuthorized = true;
                                break;
                            case Models.Account.AccountBillingType.Room:
                                authorizedRoomServices.AccountBillingType = Models.Account.AccountBillingType.Room;
                                CheckRoombasedAuthorization(authorizedRoomServices, account);
                                break;
                        }
                    }
                    else
                        RoomServicesDIResolver.Log.Write("RoomServiceHelper-Account is not found " + accountId, accountId, "", "", "", "", "", "", "", "", "", null, Log.Severity.Warning, MessageDirection.NA);
                }
            }
            catch (Exception ex)
            {
                // The failure is logged twice, once as a message and once as a full exception, and
                // then rethrown, so callers never get a partial result.
                RoomServicesDIResolver.Log.Write("RoomServiceHelper-Exception in AccountBillingTypeValidation " + ex.Message, "", "", "", "", "", "", "", "", "", "", null, Log.Severity.Error, MessageDirection.NA);
                RoomServicesDIResolver.Log.WriteException(ex, "", "", "", "", "", "", "", "", "", "", "", null, Log.Severity.Exception, MessageDirection.NA);
                throw;
            }
            return authorizedRoomServices;
        }

        /// <summary>
        /// Can only raise authorization. Outside the grace period the result stays unauthorized,
        /// with Room billing already set by the caller.
        /// </summary>
        private void CheckRoombasedAuthorization(AuthorizedRoomServices authorizedRoomServices, dynamic account)
        {
            if (IsAccountInGracePeriod(account))
            {
                authorizedRoomServices.IsAuthorized = true;
                authorizedRoomServices.IsAccountInGracePeriod = true;
            }
        }

        /// <summary>
        /// A null item returns null, which AccountBillingTypeValidation logs as account not found.
        /// The key argument is not consulted.
        /// </summary>
        public CustomAuthorization.Models.Account GetAccountById(object foundItem, string key = "")
        {
            if (foundItem != null)
                return AccountType.GetAccountbyId(foundItem.ToString());
            return null;
        }
        /// <summary>
        /// The account id is simply the item's string form. The key is ignored.
        /// </summary>
        public string GetAccountIdByKey(object foundItem, string key = "")
        {
            return foundItem.ToString();
        }

        /// <summary>
        /// Authorized only when at least one of the account's Room-type groups survives the service
        /// filter. Otherwise Rooms stays null and a warning is logged.
        /// </summary>
        public async Task<AuthorizedRoomServices> GetRoomsById<TFoundItem>(string[] services, TFoundItem foundItem, string key = "")
        {
            AuthorizedRoomServices authorizedRoomServices = new AuthorizedRoomServices { IsAuthorized = false, IsAccountInGracePeriod = false, AccountBillingType = Models.Account.AccountBillingType.Room, Rooms = null };
            var groupIndex = await RoomServicesDIResolver.SearchServiceHelper.GroupSearchService.GetGroupsByAccountId(foundItem.ToString(), Models.Group.GroupType.Room.ToString(), null, null);
            if (groupIndex != null && groupIndex.Groups != null && groupIndex.Groups.Count() > 0)
            {
                // Each group becomes a Room that takes the group id as RoomId and carries the
                // group's services.
                var rooms = groupIndex.Groups.Select(a => new Room { RoomId = a.Id, Services = a.Services }).ToList();
                rooms = await AccountType.FilterRoomsByServices(services, rooms, foundItem.ToString());
                if (rooms != null && rooms.Count > 0)
                {
                    authorizedRoomServices.Rooms = rooms;
                    authorizedRoomServices.IsAuthorized = true;
                }
                else
                    RoomServicesDIResolver.Log.Write("RoomServiceHelper-Rooms doesn't exists with room services " + JsonConvert.SerializeObject(services.ToList()) + " in Account:" + foundItem.ToString(), foundItem.ToString(), "", "", "", "", "", "", "", "", "", null, Log.Severity.Warning, MessageDirection.NA);
            }
            else
                RoomServicesDIResolver.Log.Write("RoomServiceHelper-Rooms doesn't exists for Account:" + foundItem.ToString(), foundItem.ToString(), "", "", "", "", "", "", "", "", "", null, Log.Severity.Warning, MessageDirection.NA);
            return authorizedRoomServices;
        }
        /// <summary>
        /// Tries sources in a fixed order and the first non-empty one wins: the AccountId response
        /// header, then the AccountId payload value, then the first payload key (lowercased) that
        /// is registered in PayloadItemsForAccountType with a non-null handler. If none match, it
        /// logs the parameters and returns null.
        /// </summary>
        private string GetAccountId(Dictionary<string[], object> inputParameters)
        {
            var headerAccountId = GetAccountIdFromRequestHeader();
            if (!string.IsNullOrEmpty(headerAccountId))
                return headerAccountId;

            var accountId = EvaluatePayload.GetValueByKey(inputParameters, accountIdPropertyName);
            if (!string.IsNullOrEmpty(accountId))
                return accountId;

            foreach (var inputParameter in inputParameters)
            {
                foreach (var key in inputParameter.Key)
                {
                    // Every string in each array key is tried. The matched resolver receives the
                    // payload value and the key in its original case.
                    if (RoomServicesHelper.PayloadItemsForAccountType.TryGetValue(key.ToLower(), out IAccountType accountType))
                    {
                        if (accountType != null)
                            return accountType.GetAccountIdByKey(inputParameter.Value, key);
                    }
                }
            }
            RoomServicesDIResolver.Log.Write("RoomServiceHelper-AccountId is not found with input parameters " + JsonConvert.SerializeObject(inputParameters.ToList()), "", "", "", "", "", "", "", "", "", "", null, Log.Severity.Warning, MessageDirection.NA);
            return null;
        }

        private bool IsAccountInGracePeriod(dynamic account)
        {
            // Grace lasts through the whole UTC day of GracePeriodExpirationDate. A null date
            // means no grace.
            if  (((DateTime?)(account.GracePeriodExpirationDate != null ? account.GracePeriodExpirationDate : null)).HasValue
                && ((DateTime)account.GracePeriodExpirationDate).Date.CompareTo(DateTime.UtcNow.Date) >= 0)
            {
                return true;
            }

            return false;
        }

        private string GetAccountIdFromRequestHeader()
        {
            // Reads AccountId from the current response headers and takes the first value. With no
            // current HTTP context it returns null.
            if(HttpContext.Current != null && HttpContext.Current.Response.Headers["AccountId"] != null)
                return HttpContext.Current.Response.Headers.GetValues("AccountId").ToList().FirstOrDefault();
            return null;
        }
    }
}
