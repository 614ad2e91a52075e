/*
 * Swaps a non-administrator user's role for their access level in the given group and returns that
 * level; global and partner administrators keep their role and get an empty string.
 */
namespace Crestron.Utilities.CustomAuthorization.Helpers
{
    using System;
    using Interfaces;

    public partial class GroupAuthorization : IValidation, IUserRole
    {
        public static string SetGroupAccessLevel(dynamic user, string groupId)
        {
            var groupAccess = "";
            // Kept because user.Role is overwritten below, yet the partner check needs the role
            // from before.
            var originalRole = user.Role;
            if (user.Role != Enum.GetName(typeof(AllUserRoles), AllUserRoles.GlobalAdministrator) &&
                user.Role != Enum.GetName(typeof(AllUserRoles), AllUserRoles.PartnerAdmin))
            {
                groupAccess = GetUserGroupAccess(user, groupId);
                user.Role = groupAccess;
            }

            if (!string.IsNullOrEmpty(groupAccess) && originalRole == Enum.GetName(typeof(AllUserRoles), AllUserRoles.PartnerStandardUser))
            {
                // A partner standard user with Tech or Administrator group access ends up as
                // Administrator.
                if (groupAccess == Enum.GetName(typeof(AllUserRoles), AllUserRoles.Administrator) || groupAccess == Enum.GetName(typeof(AllUserRoles), AllUserRoles.Tech)) {
                    user.Role = Enum.GetName(typeof(AllUserRoles), AllUserRoles.Administrator);
                }
            }

            return groupAccess;
        }
    }
}
