/*
 * Maps a user's role string to a default group access level: three admin roles give Administrator,
 * three user roles give Viewer, and any other role gives null.
 */
using Crestron.Utilities.CustomAuthorization.Interfaces;
using Crestron.Utilities.Models.AccessLevel;


namespace Crestron.Utilities.CustomAuthorization.Helpers
{
    public partial class GroupAuthorization : IValidation, IUserRole
    {
        private static AccessLevel? GetDefaultGroupAccess(dynamic user)
        {
            AccessLevel? accessLevel = default(AccessLevel?);

            // Because user is dynamic, Role is resolved at runtime, so a user object without a
            // Role member fails here.
            dynamic role = user.Role;

            // Both sides are lowercased, so a role of "integratoradmin" matches the
            // IntegratorAdmin enum name.
            if (role.ToLower() == (System.Enum.GetName(typeof(AllUserRoles), AllUserRoles.GlobalAdministrator)).ToLower() || role.ToLower() == (System.Enum.GetName(typeof(AllUserRoles), AllUserRoles.IntegratorAdmin)).ToLower() || role.ToLower() == (System.Enum.GetName(typeof(AllUserRoles), AllUserRoles.PartnerAdmin)).ToLower())
            {
                accessLevel = AccessLevel.Administrator;
            }

            else if (role.ToLower() == (System.Enum.GetName(typeof(AllUserRoles), AllUserRoles.PlainOldUser)).ToLower() || role.ToLower() == (System.Enum.GetName(typeof(AllUserRoles), AllUserRoles.IntegratorUser)).ToLower() || role.ToLower() == (System.Enum.GetName(typeof(AllUserRoles), AllUserRoles.PartnerStandardUser)).ToLower())
            {
                accessLevel = AccessLevel.Viewer;
            }

            // A role on neither list, such as an empty string, leaves the default null.
            return accessLevel;
        }

    }
}
