/*
 * Resolves a user's role for a group: the "unassociateddevices" group yields Administrator and an
 * empty id yields user.Role. Otherwise the group row is fetched through a static cache backed by
 * an AccountDB query. For dealer users, a customer account matching the group's AccountId replaces
 * user.Role, then SetGroupAccessLevel runs before the role is returned.
 */
using System;
using System.Linq;
using Crestron.Utilities.CustomAuthorization.Interfaces;
using Crestron.Utilities.CustomAuthorization.Models;
using Crestron.Utilities.Models;
using Crestron.Utilities.Models.AccessLevel;

namespace Crestron.Utilities.CustomAuthorization.Helpers
{
    public partial class GroupAuthorization : IValidation, IUserRole
    {
        public string GetUserRole(dynamic user, object foundItem, string key = "")
        {
            var groupId = foundItem.ToString();

            // ToLower makes the match case-insensitive; this returns before any cache or database
            // lookup.
            if (!string.IsNullOrEmpty(groupId) && groupId.ToLower() == "unassociateddevices")
                return Enum.GetName(typeof(AccessLevel), AccessLevel.Administrator);

            if (string.IsNullOrEmpty(groupId)) return user.Role;

            var groupKey = "accountdb-Groups-'" + groupId + "'";

            dynamic groupProperties = CacheProvider.CacheService("StaticCacheConnectionString")
                .GetOrAddValue(groupKey,
                    () =>
                    {
                        // Backslashes are doubled before quotes are escaped, so a'b becomes a\'b
                        // without its new backslash being doubled again.
                        var safeGroupId = groupId.Replace("\\", "\\\\").Replace("'", "\\'");
                        var query = "select * from Groups g Where g.id ='" + safeGroupId + "'";
                        return
                            CrestronAuthorizeDIResolver.AccountDB.Get<dynamic>("Groups", query).ToList()
                                .FirstOrDefault();
                    });

            if (groupProperties != null && groupProperties.AccountId != null && user.DealerUser != null &&
                user.DealerUser)
            {
                // The first matching account wins, and user.Role is overwritten in place.
                foreach (var customerAccount in user.CustomerAccounts)
                {
                    if (customerAccount.CustomerAccountId.ToString() == groupProperties.AccountId.ToString())
                    {
                        user.Role = customerAccount.AccessRole;
                        break;
                    }
                }
            }

            SetGroupAccessLevel(user, groupId);

            return user.Role;
        }
    }
}
