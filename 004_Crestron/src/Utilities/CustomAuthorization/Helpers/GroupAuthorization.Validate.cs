/*
 * Decides whether a user may act on a group: the found item is read as a group id, the group comes
 * from a shared cache filled from the accounts database, and access requires a matching account or
 * a passing dealer-account check.
 */
using Crestron.Utilities.CustomAuthorization.Interfaces;
using System;
using System.Linq;
using System.Web;

namespace Crestron.Utilities.CustomAuthorization.Helpers
{
    public partial class GroupAuthorization : IValidation, IUserRole
    {

        public bool Validate(dynamic user, object foundItem, string key = "")
        {
            // The literal unassociateddevices, in any letter case, is allowed without a lookup.
            if(foundItem != null && !String.IsNullOrEmpty(foundItem.ToString()) && foundItem.ToString().ToLower() == "unassociateddevices")
            {
                return true;
            }
            else if(foundItem != null)
            {
                // Throws a format exception if the text is not a GUID.
                Guid groupId = Guid.Parse(foundItem.ToString());
                string cachekey = $"accountdb-Groups-'{groupId}'";
                // The database query runs only when this key is not already cached.
                dynamic group = CacheProvider.CacheService("StaticCacheConnectionString").GetOrAddValue<dynamic>(cachekey, () =>
                {
                    string groupsConditionQuery = String.Format("select * from Groups g Where g.id ='{0}'", groupId);
                    return CrestronAuthorizeDIResolver.AccountDB.Get<dynamic>("Groups", groupsConditionQuery).ToList().FirstOrDefault();
                });

                if (group != null && group.AccountId != null)
                {
                    if (group.AccountId == user.AccountId.ToString())
                    {
                        return true;
                    }
                    else if (user.CustomerAccounts != null)
                    {
                        // The dealer check's answer is returned as-is, so a denial here is not
                        // logged.
                        return DealerAccountAuthorization.IsAuthorizedUser(user, group.AccountId.ToString());
                    }

                    CrestronAuthorizeDIResolver.Log.Write($"Authorization Error: Device {foundItem.ToString()} Account Id {group.AccountId} doesn't match Account Id {user.AccountId.ToString()} of User {user.id}", "", "", "", "", "", "", "", "", "", "");
                    return false;
                }
            }
            // Reached for a null item, or a group or account id that is missing, without logging.
            return false;
        }
    }
}
