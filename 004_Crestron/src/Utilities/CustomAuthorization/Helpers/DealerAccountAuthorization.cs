/*
 * Decides whether a user may act on an account by matching the customer account ids on dynamic
 * user objects and on Account records. IsAuthorizedUser and IsAuthorizedDealerUser compare ids
 * directly on the objects passed in. DealerHasAccess first tries IsAuthorizedUser and, if that
 * fails, loads the target Account and looks for an id it shares with the user.
 * IsValidDealerCustomer loads the dealer's Account the same way and checks that the customer's
 * AccountId is among its CustomerAccounts. Both loads build the same cache key for a given id, so
 * they read the same cached record.
 */
using System;
using System.Linq;
using Crestron.Utilities.CustomAuthorization.Models;

namespace Crestron.Utilities.CustomAuthorization.Helpers
{
    public class DealerAccountAuthorization
    {
        /// <summary>
        /// Checks if the User ACcount Id matches to the incoming Account Id
        /// </summary>
        /// <param name="User"></param>
        /// <param name="AccountId"></param>
        /// <returns></returns>
        public static bool IsAuthorizedUser(dynamic User, string AccountId)
        {
            // Ids are compared as strings, so AccountId must be in the same text form that
            // CustomerAccountId.ToString() produces; the first match returns true without logging.
            foreach (dynamic accountId in User.CustomerAccounts)
                if (accountId.CustomerAccountId.ToString() == AccountId)
                    return true;
            // Reached only when no account matched, which includes an empty CustomerAccounts list.
            CrestronAuthorizeDIResolver.Log.Write($"Authorization Error: Account Id {AccountId} doesn't match one of the Account Ids {User.CustomerAccounts} of User {User.id}", "", "", "", "", "", "", "", "", "", "", null, Log.Severity.Error, MessageDirection.NA);
            return false;
        }

        /// <summary>
        /// Method to check if the loggedIn user has access to the dealer user resource
        /// </summary>
        /// <param name="loggedInUser"></param>
        /// <param name="dealerUser"></param>
        /// <returns></returns>
        public static bool IsAuthorizedDealerUser(dynamic loggedInUser, dynamic dealerUser)
        {
            foreach (dynamic userAccountId in loggedInUser.CustomerAccounts)
            {
                foreach (dynamic dealeruserAccountId in dealerUser.CustomerAccounts)
                {
                    // One shared customer account between the two users is enough; the method
                    // returns on the first matching pair.
                    if (dealeruserAccountId.CustomerAccountId.ToString() == userAccountId.CustomerAccountId.ToString()) return true;
                }
            }
            CrestronAuthorizeDIResolver.Log.Write($"Authorization Error: User Id {loggedInUser.id} doesn't match customer Account Ids of {dealerUser.id} ", "", "", "", "", "", "", "", "", "", "", null, Log.Severity.Error, MessageDirection.NA);
            return false;
        }

        /// <summary>
        /// CHecks if the DealerUser has access to the given account
        /// </summary>
        /// <param name="loggedInUser"></param>
        /// <param name="accountId"></param>
        /// <returns></returns>
        public static bool DealerHasAccess(dynamic loggedInUser, string accountId)
        {
            bool hasAccess = DealerAccountAuthorization.IsAuthorizedUser(loggedInUser, accountId);

            if (!hasAccess)
            {
                // The key format matches the one in IsValidDealerCustomer, so either method reuses
                // the Account the other cached for this id.
                string cacheKey = $"accountdb-Accounts-'{accountId}'";
                var Account = CacheProvider.CacheService("StaticCacheConnectionString").GetOrAddValue(cacheKey,
                    () =>
                    {
                        string sql = $"select * from Accounts a Where a.id ='{EscapeSqlLiteral(accountId)}'";
                        // FirstOrDefault yields null when no row has this id, and the null check
                        // below handles that.
                        return (from p in CrestronAuthorizeDIResolver.AccountDB.Get<Account>("Accounts", sql) select p).ToList().FirstOrDefault();
                    }, null);

                if (Account != null && Account.CustomerAccounts!=null)
                {
                    // Here each id is a Guid compared with the user's CustomerAccountId through
                    // dynamic equality, not as strings as in IsAuthorizedUser.
                    foreach (Guid dealerAccountId in Account.CustomerAccounts)
                    {
                        foreach (dynamic userAccountId in loggedInUser.CustomerAccounts)
                        {
                            if (dealerAccountId == userAccountId.CustomerAccountId)
                            {
                                hasAccess = true;
                                // Leaves the inner loop only; once hasAccess is true nothing
                                // resets it.
                                break;
                            }
                        }
                    }
                }
            }

            // Logged once, whether both checks failed or the Account was not found.
            if (!hasAccess)
            {
                CrestronAuthorizeDIResolver.Log.Write($"Authorization Error: User Id {loggedInUser.id} doesn't match Account Id of user accessing {accountId} ", "", "", "", "", "", "", "", "", "", "", null, Log.Severity.Error, MessageDirection.NA);
            }
            return hasAccess;


        }

        /// <summary>
        /// CHecks if the CustomerUser is a valid account with respect to Dealer Account
        /// </summary>
        /// <param name="customerUser"></param>
        /// <param name="dealerAccountId"></param>
        /// <returns></returns>
        public static bool IsValidDealerCustomer(dynamic customerUser, string dealerAccountId)
        {
            bool hasAccess = false;

            string cacheKey = $"accountdb-Accounts-'{dealerAccountId}'";
            var dealerAccount = CacheProvider.CacheService("StaticCacheConnectionString").GetOrAddValue(cacheKey,
                () =>
                {
                    string sql = $"select * from Accounts a Where a.id ='{EscapeSqlLiteral(dealerAccountId)}'";
                    return (from p in CrestronAuthorizeDIResolver.AccountDB.Get<Account>("Accounts", sql) select p).ToList().FirstOrDefault();
                }, null);

            // Only a missing dealer Account or a null CustomerAccounts list is logged; a list that
            // lacks the customer's id returns false silently.
            if (dealerAccount !=null && dealerAccount.CustomerAccounts!=null)
            {
                foreach (Guid customeruserAccountId in dealerAccount.CustomerAccounts)
                {
                   
                    // The Guid is compared with customerUser.AccountId through dynamic equality.
                    if (customeruserAccountId == customerUser.AccountId)
                    {
                        hasAccess = true;
                        break;
                    }
                }
            }
            else
            {
                CrestronAuthorizeDIResolver.Log.Write($"Authorization Error: Account Id {dealerAccountId} doesn't match Account Id {customerUser.AccountId.ToString()} of User {customerUser.id}", "", "", "", "", "", "", "", "", "", "", null, Log.Severity.Error, MessageDirection.NA);
                hasAccess = false;
            }
           

            return hasAccess;
        }

        private static string EscapeSqlLiteral(string value)
        {
            // Backslashes are doubled before each quote gets a backslash prefix, so the prefixes
            // added for quotes are not doubled again; for example, a'b\ becomes a\'b\\. Null is
            // returned as null.
            return value == null ? null : value.Replace("\\", "\\\\").Replace("'", "\\'");
        }
    }
}
