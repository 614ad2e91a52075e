/*
 * Decides whether a user may make a request that needs given permissions, and returns a flag with
 * a status string. IsAuthorized loads the user from a cache backed by the user database, then
 * rejects deactivated or deleted users and inactive or expired accounts. A user whose own role
 * grants a privileged permission that the request also needs is let through at once. Otherwise it
 * pulls identifier values out of the payload, works out the user's effective role from them,
 * checks that role's permissions, and runs each matching validator from the search map over the
 * same values.
 */
using Crestron.Utilities.CustomAuthorization.Interfaces;
using Crestron.Utilities.CustomAuthorization.Models;
using Crestron.Utilities.Models.Account;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Web;

namespace Crestron.Utilities.CustomAuthorization.Helpers
{
    public class AuthorizationHelper
    {
        /// <summary>
        /// Names the role permission collection in the user database, and forms part of the cache
        /// key for each role's permission list.
        /// </summary>
        private static string RolePermissionsCollection = "RolePermissions";
        /// <summary>
        /// Set at the start of every IsAuthorized call and read back through RequiredPermissions;
        /// one static value is shared by all callers.
        /// </summary>
        private static string[] _requiredPermissions;

        private static List<string> AllowedPermissionForOwnProfileUpdate = new List<string>() { "CanUserProfileSaveChanges", "CanSaveDealerUserProfile" };

        /// <summary>
        /// Maps lowercased payload key names to the validator that ValidatePayload runs on their
        /// values. GetUniqueInputParameters also searches the payload for these keys. "roleid" maps
        /// to null, so its values are collected but never validated.
        /// </summary>
        private static Dictionary<string, IValidation> _searchPayloadItems = new Dictionary<string, IValidation>
        {
            { "userid", new UserAuthorization() },
            { "userprincipalname", new UserAuthorization() },
            { "accountid", new AccountAuthorization() },
            { "dealeraccountid", new AccountAuthorization()},
            { "deviceid", new DeviceAuthorization() },
            { "cid", new DeviceAuthorization() },
            { "mac", new DeviceAuthorization() },
            { "parentcid", new DeviceAuthorization() },
            { "groupid", new GroupAuthorization() },
            { "parentgroupid", new GroupAuthorization() },
            { "dragedgroupid", new GroupAuthorization() },
            { "roleid", null },
            { "groupparentid", new GroupAuthorization() }

        };

        public static Dictionary<string, IValidation> SearchPayloadItems
        {
            get
            {
                return _searchPayloadItems;
            }
        }

        /// <summary>
        /// Maps lowercased payload key names to the object that reports the user's role for a
        /// value. It has no "userprincipalname" or "dealeraccountid", so those keys add no role in
        /// GetCurrentRoleOfUser, and neither does "roleid" with its null entry.
        /// </summary>
        private static readonly Dictionary<string, IUserRole> _payloadItemsForRole = new Dictionary<string, IUserRole>
        {
            { "userid", new UserAuthorization() },
            { "accountid", new AccountAuthorization() },
            { "deviceid", new DeviceAuthorization() },
            { "cid", new DeviceAuthorization() },
            { "mac", new DeviceAuthorization() },
            { "parentcid", new DeviceAuthorization() },
            { "groupid", new GroupAuthorization() },
            { "parentgroupid", new GroupAuthorization() },
            { "dragedgroupid", new GroupAuthorization() },
            { "roleid", null },
            { "groupparentid", new GroupAuthorization() }

        };

        public static Dictionary<string, IUserRole> PayloadItemsForRole
        {
            get
            {
                return _payloadItemsForRole;
            }
        }

        /// <summary>
        /// The steps run in this order: user lookup, active checks, privileged shortcut, payload
        /// validity, role permission, then per-value validation. After the active check the status
        /// string is whatever IsAccountAndUserActive wrote. Only a failed role permission check
        /// replaces it.
        /// </summary>
        public static async System.Threading.Tasks.Task<Tuple<bool, string>> IsAuthorized(string userId, string[] requiredPermissions, EvaluatePayload payload)
        {
            _requiredPermissions = requiredPermissions;

            var authorizationStatus = "success";
            dynamic user = GetUser(userId);
            if (user == null)
            {
                authorizationStatus = "user_not_found";
                return new Tuple<bool, string>(false, authorizationStatus);
            }

            bool isUserActive = IsAccountAndUserActive(user, out authorizationStatus);
            if (!isUserActive)
                return new Tuple<bool, string>(false, authorizationStatus);

            if (UserHasPrivilegedPermission(user, requiredPermissions))
                return new Tuple<bool, string>(true, authorizationStatus);

            if (!payload.IsValid())
                return new Tuple<bool, string>(false, authorizationStatus);

            // Keys here are one-element arrays compared by reference, so entries are found by
            // scanning rather than by key lookup.
            Dictionary<string[], object> inputParameters = GetUniqueInputParameters(payload);

            // When the payload has a top-level "SupportProvidersInfo" entry, values under the
            // exact key name "DealerAccountId" are dropped. They then take part in neither role
            // resolution nor validation.
            if (payload?._dictIncomingData != null && payload._dictIncomingData.Any() && payload._dictIncomingData.Any(x => x.Key[0].Equals("SupportProvidersInfo")))
            {
                var dealeraccountkey = inputParameters.Where(i => i.Key.Contains("DealerAccountId"));
                var filteredinputParameters = inputParameters.Except(dealeraccountkey);

                inputParameters = filteredinputParameters.ToDictionary(r => r.Key, r => r.Value);
            }

            if (!UserHasPermission(user, requiredPermissions, inputParameters))
            {
                authorizationStatus = "user_noPermission";
                return new Tuple<bool, string>(false, authorizationStatus);
            }

            return new Tuple<bool, string>(ValidatePayload(user, inputParameters), authorizationStatus);
        }

        /// <summary>
        /// Cached per userId as passed, while the query compares lowercased ids. Ids that differ
        /// only in case therefore match the same row but get separate cache entries. Returns null
        /// when no user matches, which IsAuthorized reports as "user_not_found".
        /// </summary>
        public static dynamic GetUser(string userId)
        {
            return CacheProvider
                    .CacheService("StaticCacheConnectionString")
                    .GetOrAddValue($"userdb-Users-'{userId}'", () =>
                    {
                        var query = $"SELECT * FROM Users u WHERE lower(u.id)='{EscapeQueryValue(userId.ToLower())}'";
                        return CrestronAuthorizeDIResolver.UserDB.Get<HydrogenUser>("Users", query).ToList().FirstOrDefault();
                    });
        }

        /// <summary>
        /// Backslashes are doubled before quotes are escaped, so the backslash added in front of a
        /// quote is not doubled again; for example a'b\ becomes a\'b\\. Null stays null.
        /// </summary>
        private static string EscapeQueryValue(string value)
        {
            return value?.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        /// <summary>
        /// Returns true with the status left at "user_UnAuthorizedAccess" when every check passes;
        /// each failure sets its own status. Any exception, including one from a missing account
        /// row, yields false with that default status.
        /// </summary>
        private static bool IsAccountAndUserActive(dynamic user, out string userActiveStatus)
        {
            var isUserAndAccountActive = true;
            userActiveStatus = "user_UnAuthorizedAccess";
            var accountID = string.Empty;

            try
            {
                CrestronAuthorizeDIResolver.Log.Write($"User Details in IsAccountAndUserActive {JsonConvert.SerializeObject(user)}", UserId: user.id);

                if (!user.IsActive || user.IsDeleted)
                {
                    isUserAndAccountActive = false;
                    CrestronAuthorizeDIResolver.Log.Write(
                        $"User {user.id} is not active, IsActive:{user.IsActive} IsDeleted:{user.IsDeleted}",
                        UserId: user.id, Severity: Log.Severity.Warning);

                    // A user who is both inactive and deleted is reported as "user_deactivated".
                    userActiveStatus = (!user.IsActive) ? "user_deactivated" : "user_deleted";
                    return isUserAndAccountActive;
                }

                accountID = user.AccountId.ToString();
                // A user with an empty account id skips the account checks and counts as active.
                if (!String.IsNullOrEmpty(accountID))
                {
                    dynamic isDealerUser = (user.DealerUser != null && user.DealerUser);

                    // Dealer users expose their account id to the caller through a header on the
                    // current HTTP response.
                    if (isDealerUser)
                        HttpContext.Current.Response.AddHeader("AccountId", accountID);

                    var locals = accountID;
                    var accountDetails = CacheProvider
                        .CacheService("StaticCacheConnectionString")
                        .GetOrAddValue($"accountdb-Accounts-'{accountID}'", () =>
                        {
                            var query = "select * from Accounts a Where a.id ='" + EscapeQueryValue(locals) + "'";
                            return CrestronAuthorizeDIResolver.AccountDB.Get<Account>("Accounts", query).ToList().FirstOrDefault();
                        });

                    // Room-billed accounts are never rejected here. Other accounts fail when
                    // inactive, or when the expiration date falls before today's UTC date; an
                    // account that expires today still passes. An account that is both inactive
                    // and expired is reported as "account_inactive".
                    if (accountDetails.BillingType != AccountBillingType.Room &&
                        (!accountDetails.IsActive || (accountDetails.ExpirationDate.HasValue && accountDetails.ExpirationDate.HasValue && accountDetails.ExpirationDate.Value.Date.CompareTo(DateTime.UtcNow.Date) < 0)))
                    {
                        CrestronAuthorizeDIResolver.Log.Write(
                            $"User {user.id} Account {accountID}  IsActive:{accountDetails.IsActive}",
                            UserId: user.id);
                        
                        isUserAndAccountActive = false;
                        userActiveStatus = !accountDetails.IsActive ? "account_inactive" : "account_expired";
                    }
                }
            }
            catch (Exception ex)
            {
                isUserAndAccountActive = false;
                userActiveStatus = "user_UnAuthorizedAccess";

                CrestronAuthorizeDIResolver.Log.Write(
                   $"Error in IsAccountAndUserActive User {user.id} Account {accountID}",
                    UserId: user.id, Severity: Log.Severity.Error);

                CrestronAuthorizeDIResolver.Log.WriteException(ex,
                    Message: $"Error in IsAccountAndUserActive User {user.id} Account {accountID}",
                    UserId: user.id);
            }
            return isUserAndAccountActive;
        }

        /// <summary>
        /// Dealer users first have their roles renamed by SetDealerRole. For "CanUnClaimDevice",
        /// any role other than plainolduser is used as it stands; otherwise the role comes from the
        /// payload values. Access is granted when any permission of that role appears in
        /// requiredPermissions, compared ignoring case.
        /// </summary>
        private static bool UserHasPermission(dynamic user, string[] requiredPermissions, Dictionary<string[], object> inputData)
        {
            string[] permissions = new[] { "" };
            bool hasPermission = false;

            if (user.DealerUser != null && user.DealerUser)
            {
                SetDealerRole(user);
            }

            string userRole = "";

            // Because SetDealerRole runs first, a dealer who was plainolduser already reads
            // IntegratorUser here and takes this branch.
            if (requiredPermissions.Contains("CanUnClaimDevice") && user.Role.ToLower() != "plainolduser")
            {
                userRole = user.Role;
            }
            else
                userRole = (String)GetCurrentRoleOfUser(user, inputData);

            if (String.IsNullOrEmpty(userRole))
            {
                CrestronAuthorizeDIResolver.Log.Write($"User {user.id} doesn't have Role for inputData {inputData}",
                    Severity: Log.Severity.Warning);
                return false;
            }
            else
            {
                permissions = GetPermissionsForRole(userRole);
                foreach (var reqPermission in permissions)
                {
                    if (requiredPermissions.Contains(reqPermission, StringComparer.InvariantCultureIgnoreCase))
                    {
                        hasPermission = true;
                        break;
                    }
                }
            }
            if (!hasPermission)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Rewrites the role on the user object itself, matching the old role ignoring case; any
        /// other role is left unchanged.
        /// </summary>
        private static void SetDealerRole(dynamic user)
        {
            if (user.Role.ToLower() == "globaladministrator")
                user.Role = "IntegratorAdmin";
            else if (user.Role.ToLower() == "plainolduser")
                user.Role = "IntegratorUser";
        }
        public static string[] RequiredPermissions
        {
            get
            {
                return _requiredPermissions;
            }
        }

        /// <summary>
        /// Asks the role lookup for the user's role on every matched payload value. One empty
        /// answer ends the search and yields "", which UserHasPermission treats as no access.
        /// Collected roles are sorted by underlying enum value and the lowest is returned. With
        /// none collected, the user's own role is parsed instead. A role string that fails to parse
        /// is added as the enum's default value.
        /// </summary>
        private static String GetCurrentRoleOfUser(dynamic user, Dictionary<string[], object> inputData)
        {
            bool isNoRole = false;
            AllUserRoles role = new AllUserRoles();
            List<AllUserRoles> serverRoles = new List<AllUserRoles>();

            foreach (var inputKey in inputData)
            {
                if (isNoRole)
                {
                    // The inner break only leaves the key loop, so this check is needed to end the
                    // outer loop too.
                    break;
                }

                foreach (var key in inputKey.Key)
                {
                    if (PayloadItemsForRole.TryGetValue(key.ToLower(), out var sRole))
                    {
                        if (sRole != default(IUserRole))
                        {
                            string RoleOfUserInDevice = sRole.GetUserRole(user, inputKey.Value, key);
                            if (string.IsNullOrEmpty(RoleOfUserInDevice))
                            {
                                isNoRole = true;
                                break;
                            }
                            Enum.TryParse<AllUserRoles>(RoleOfUserInDevice, out role);
                            serverRoles.Add(role);
                        }
                    }
                }
            }
            if (isNoRole)
                return "";
            else
            {
                if (serverRoles.Any())
                {
                    // Example: if a device gives a role with value 2 and a group gives one with
                    // value 5, the sort puts 2 first and its name is returned.
                    serverRoles.Sort();
                }
                else
                {
                    Enum.TryParse(user.Role, out role);
                    serverRoles.Add(role);
                }

                return Enum.GetName(typeof(AllUserRoles), serverRoles[0]);
            }
        }

        /// <summary>
        /// Uses the user's stored role, before any dealer renaming. Returns true only when some
        /// permission in CrestronAuthorizeAttribute.PrivilegedAccessPermissions is both granted to
        /// that role and required, both compared ignoring case.
        /// </summary>
        public static bool UserHasPrivilegedPermission(dynamic user, string[] requiredPermissions)
        {
            string[] permissions = new[] { "" };
            bool hasPermissions = false;

            permissions = GetPermissionsForRole((String)user.Role);

            foreach (var privilegedPermission in CrestronAuthorizeAttribute.PrivilegedAccessPermissions)
            {
                if (permissions.Contains(privilegedPermission, StringComparer.InvariantCultureIgnoreCase)
                    && requiredPermissions.Contains(privilegedPermission, StringComparer.InvariantCultureIgnoreCase))
                {
                    hasPermissions = true;
                    break;
                }
            }
            return hasPermissions;
        }

        /// <summary>
        /// Cached per role id. On a miss it loads the collection and takes the first entry whose
        /// Role equals roleId exactly, case included.
        /// </summary>
        public static string[] GetPermissionsForRole(string roleId)
        {
            return CacheProvider
            .CacheService("StaticCacheConnectionString")
            .GetOrAddValue($"userdb-{RolePermissionsCollection}-'{roleId}'", () =>
            {
                var role = CrestronAuthorizeDIResolver.UserDB.Get<RolePermissions>(RolePermissionsCollection).Where(x => x.Role == roleId).AsEnumerable().FirstOrDefault();
                return role.Permissions;
            });
        }

        /// <summary>
        /// Every non-null validator matched by a key must pass, and the first failure returns false
        /// at once. If no key reaches a validator, for instance when only "roleid" values are
        /// present, the result is false.
        /// </summary>
        private static bool ValidatePayload(dynamic user, Dictionary<string[], object> inputParameters)
        {
            bool isUserValid = false;

            // iterate payloadItems from attribute and compare with user's items
            foreach (var inputKey in inputParameters)
            {
                foreach (var key in inputKey.Key)
                {
                    if (SearchPayloadItems.TryGetValue(key.ToLower(), out var sRole))
                    {
                        if (sRole != null)
                        {
                            isUserValid = sRole.Validate(user, inputKey.Value, key);
                            if (!isUserValid)
                                return isUserValid;
                        }
                    }
                }
            }
            return isUserValid;
        }

        /// <summary>
        /// Keeps one entry per pair of lowercased last key segment and value; of equal pairs the
        /// last one found wins. Null, empty and "null" values (the last in any case) are dropped.
        /// Each kept key becomes a one-element array of its last segment in its original case.
        /// Example: paths Devices/0/DeviceId = "x" and DeviceId = "x" collapse to one ["DeviceId"]
        /// entry, while DeviceId = "x" and DeviceId = "y" both stay.
        /// </summary>
        private static Dictionary<string[], object> GetUniqueInputParameters(EvaluatePayload payload)
        {
            var inputData = payload.SearchForItems(SearchPayloadItems.Keys.ToArray());

            var filteredData = inputData.Select(pair => pair).GroupBy(pair => new { LastKey = pair.Key.Last().ToLower(), pair.Value }).Select(group => group.Last())
                .Where(pair => pair.Value != null && pair.Value.ToString() != "" && pair.Value.ToString().ToLower() != "null")
                .ToDictionary(item => new[] { item.Key.Last() }, item => item.Value);

            return filteredData;
        }
    }
}
