/*
 * Resolves a user's role for an account and checks their access to it, taking the account id from
 * the found item's string form. The literal "noaccount" skips all account checks, and validation
 * falls back to dealer checks when the user's own account id doesn't match.
 */
using Crestron.Utilities.CustomAuthorization.Interfaces;

namespace Crestron.Utilities.CustomAuthorization.Helpers
{
    //Uses the "Role" property on the user object to determine what role they have with an account
    public class AccountAuthorization : IValidation, IUserRole
    {
        public string GetUserRole(dynamic user, object foundItem, string key = "")
        {
            var accountId = foundItem.ToString();
            dynamic role = string.Empty;

            // For "noaccount", the user's own Role is returned instead of a per-account lookup.
            if (accountId == "noaccount")
                return user.Role;

            role = UserRoles.GetUserRole(user, accountId);
            return role;
        }

        public bool Validate(dynamic user, object foundItem, string key = "")
        {
            var accountId = foundItem.ToString();

            if (!string.IsNullOrEmpty(accountId))
            {
                if(accountId == "noaccount")
                    return true;

                //True if the user keys match
                if (accountId == user.AccountId.ToString())
                    return true;

                // A non-null CustomerAccounts routes to DealerHasAccess; otherwise
                // IsValidDealerCustomer decides.
                if (user.CustomerAccounts != null)
                    return DealerAccountAuthorization.DealerHasAccess(user, accountId);

                return DealerAccountAuthorization.IsValidDealerCustomer(user, accountId);
            }
            // An empty account id denies access.
            return false;
        }
    }
}
