/*
 * Works out the role string a user holds for a given account, returning an empty string when no
 * role applies. GetUserRole first checks whether the account is the user's own. If not, it
 * branches on whether the user and an optional dealer user carry customer account lists, and hands
 * off to dealer authorization, to GetDealerRole, or to a cached account lookup. Both lookups build
 * the same cache key and query, so they share one cached entry per account id.
 */
using System.Linq;
using System;
using System.Runtime.ExceptionServices;
using Crestron.Utilities.CustomAuthorization.Models;
using Newtonsoft.Json.Linq;

namespace Crestron.Utilities.CustomAuthorization.Helpers
{
    public class UserRoles
    {
        /// <summary>
        /// GetUserRole
        /// </summary>
        /// <param name="user">user object</param>
        /// <param name="accountID">account id</param>
        /// <param name="dealerUser">dealer user object</param>
        /// <returns>user role</returns>
        public static string GetUserRole(dynamic user, string accountID, dynamic dealerUser = null)
        {
            var role = "";
            // A null or empty accountID skips every check and returns "".
            if (!string.IsNullOrEmpty(accountID))
            {
                // The user's AccountId is compared by its string form, so any id type matches its
                // text.
                if (user.AccountId.ToString() == accountID)
                {
                    role = user.Role;
                }
                else
                {
                    // The dealer authorization path needs all three: the user's customer accounts,
                    // a dealer user, and that dealer user's customer accounts.
                    dynamic authDealerUser = user.CustomerAccounts != null && dealerUser != null && dealerUser.CustomerAccounts != null;
                    if (authDealerUser)
                    {
                        //This is necessary because User object does not contain dealer  user, so we need to pass dealer user.
                        if (DealerAccountAuthorization.IsAuthorizedDealerUser(user, dealerUser))
                        {
                            role = user.Role;
                        }
                    }
                    else if (user.CustomerAccounts != null)
                    {
                        // A user with customer accounts but no usable dealer user is resolved by
                        // GetDealerRole.
                        role = UserRoles.GetDealerRole(user, accountID);
                    }
                    else
                    {
                        var cacheKey = "accountdb-Accounts-'" + accountID + "'";
                        var account = CacheProvider.CacheService("StaticCacheConnectionString").GetOrAddValue(cacheKey, () =>
                        {
                            // Backslashes are escaped before quotes, so the backslash added before
                            // a quote is not doubled again; a'b becomes a\'b.
                            var query = "select * from Accounts a Where a.id ='" + accountID.Replace("\\", "\\\\").Replace("'", "\\'") + "'";
                            return CrestronAuthorizeDIResolver.AccountDB.Get<Account>("Accounts", query).ToList().FirstOrDefault();
                        });
                        if (account != null && account.CustomerAccounts != null)
                        {
                            // The user keeps their own role only if their AccountId appears in the
                            // target account's CustomerAccounts list.
                            foreach (var item in account.CustomerAccounts)
                            {
                                if (item == user.AccountId)
                                {
                                    role = user.Role;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // Logged when the target account is not found or lists no customer
                            // accounts, and the role stays "".
                            CrestronAuthorizeDIResolver.Log.Write(String.Format("Authorization Error: Account Id {0} doesn't match Account Id {1} of User {2}", accountID, (object)user.AccountId.ToString(), (object)user.id));
                        }
                    }
                }
            }
            return role;
        }

        /// <summary>
        /// Picks the role from the dealer user's entry for accountID, or falls back to the cached
        /// account record.
        /// </summary>
        private static string GetDealerRole(dynamic dealerUser, string accountID)
        {
            var isUpdated = false;
            var role = "";
            foreach (var item in dealerUser.CustomerAccounts)
            {
                if (item.CustomerAccountId.ToString() == accountID)
                {
                    // AccessRole is written back onto the passed dealerUser, so the caller's
                    // object carries the new role afterwards.
                    dealerUser.Role = item.AccessRole;
                    role = dealerUser.Role;
                    isUpdated = true;
                    break;
                }
            }

            // Runs only when no CustomerAccountId in the dealer user's list matched accountID.
            if (!isUpdated)
            {
                var cacheKey = "accountdb-Accounts-'" + accountID + "'";
                var account = CacheProvider.CacheService("StaticCacheConnectionString").GetOrAddValue(cacheKey, () =>
                {
                    var query = "select * from Accounts a Where a.id ='" + accountID.Replace("\\", "\\\\").Replace("'", "\\'") + "'";
                    return CrestronAuthorizeDIResolver.AccountDB.Get<Account>("Accounts", query).ToList().FirstOrDefault();
                });
                if (account != null && account.CustomerAccounts != null)
                {
                    foreach (var item in account.CustomerAccounts)
                    {
                        foreach (var dealerItem in dealerUser.CustomerAccounts)
                        {
                            // A customer account that the target account and the dealer user share
                            // gives the dealer user's current Role.
                            if (dealerItem.CustomerAccountId == item)
                            {
                                role = dealerUser.Role;

                                break;
                            }
                        }
                    }
                }
            }

            // Still "" when neither the direct match nor the shared-account check found anything.
            return role;
        }

    }
}
