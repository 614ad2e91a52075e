/*
 * Decides whether a caller may act on the user record whose id is foundItem, and which role the
 * caller acts under. Validate looks up the target user and compares account ids, handing dealer
 * and customer relationships to DealerAccountAuthorization. GetUserRole raises the caller's own
 * role when editing their own profile under a listed save permission; otherwise it delegates to
 * UserRoles.GetUserRole with the target's account.
 */
using Crestron.Utilities.CustomAuthorization.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Crestron.Utilities.CustomAuthorization.Helpers
{
    public class UserAuthorization : IValidation, IUserRole
    {
        readonly List<string> AllowedPermissionForOwnProfileUpdate = new List<string>()
        {
            "CanUserProfileSaveChanges",
            "CanSaveDealerUserProfile"
        };

        public bool Validate(dynamic user, object foundItem, string key = "")
        {
            string id = foundItem.ToString();

            var u = AuthorizationHelper.GetUser(id);

            // An id that matches no user passes validation rather than failing it.
            if (u == null) { return true; }

            string customerId = u.AccountId.ToString();

            if (!string.IsNullOrEmpty(customerId))
            {
                if (customerId == user.AccountId.ToString()) { return true; }

                // Both sides having customer accounts means a dealer-to-dealer check; only the
                // caller having them means a check against the caller's customers; otherwise a
                // dealer-customer check.
                if (user.CustomerAccounts != null && u.CustomerAccounts != null)
                {
                    return DealerAccountAuthorization.IsAuthorizedDealerUser(user, u);
                }

                if (user.CustomerAccounts != null)
                {
                    return DealerAccountAuthorization.IsAuthorizedUser(user, customerId);
                }

                return DealerAccountAuthorization.IsValidDealerCustomer(user, customerId);
            }
            else
            {
                return false;
            }
        }

        public string GetUserRole(dynamic user, object foundItem, string key = "")
        {
            string role = user.Role;
            string idToUpdate = foundItem.ToString();

            // Elevation only applies when the shared AuthorizationHelper.RequiredPermissions
            // contains one of the listed permissions and the ids match ignoring case.
            if (AllowedPermissionForOwnProfileUpdate.Exists((permission) => AuthorizationHelper.RequiredPermissions.Contains(permission)))
            {
                if (idToUpdate.ToLower() == user.id.ToLower())
                {
                    // The raised role is written back onto user, so later reads of user.Role see
                    // it too.
                    if (user.Role == AllUserRoles.PlainOldUser.ToString())
                    {
                        user.Role = AllUserRoles.GlobalAdministrator.ToString();
                        return user.Role;
                    }

                    if (user.Role == AllUserRoles.IntegratorUser.ToString())
                    {
                        user.Role = AllUserRoles.IntegratorAdmin.ToString();
                        return user.Role;
                    }

                    if (user.Role == AllUserRoles.PartnerStandardUser.ToString())
                    {
                        user.Role = AllUserRoles.PartnerAdmin.ToString();
                        return user.Role;
                    }
                }
            }

            // Other roles, and callers editing someone else's profile, fall through to this
            // lookup.
            var u = AuthorizationHelper.GetUser(idToUpdate);

            if (u == null) return user.Role;

            string uId = u.AccountId.ToString();

            role = UserRoles.GetUserRole(user, uId, u);

            return role;
        }
    }
}
