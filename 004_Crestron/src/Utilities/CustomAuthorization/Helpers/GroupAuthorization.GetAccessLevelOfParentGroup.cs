/*
 * Finds the name of the access level a user gets on a group through its parent group. It loads the
 * account's groups and asks GetAccessLevel for the user's level on the parent. If that yields
 * null, it falls back to GetDefaultGroupAccess.
 */
using Crestron.Utilities.CustomAuthorization.Interfaces;
using Crestron.Utilities.Models.AccessLevel;
using System;
using System.Collections.Generic;
using System.Linq;
namespace Crestron.Utilities.CustomAuthorization.Helpers
{
    public partial class GroupAuthorization : IValidation, IUserRole
    {
        private static string GetAccessLevelOfParentGroup(dynamic user, dynamic group)
        {
            string groupAccess = "";
            string query = "select * from Groups g Where g.Type = 'Group' and g.AccountId='{0}'";
            // Backslashes are doubled before quotes are escaped, so the backslashes added for
            // quotes are not doubled again.
            query = string.Format(query, group.AccountId.ToString().Replace("\\", "\\\\").Replace("'", "\\'"));
            List<dynamic> parentGroup = CrestronAuthorizeDIResolver.AccountDB.Get<dynamic>("Groups", query).ToList();
            // The parent is looked up by GroupParentId within every group of the account.
            dynamic parentAccessLevel = GetAccessLevel(parentGroup, group.GroupParentId.ToString(), null, user.id);
            if (parentAccessLevel != null)
            {
                groupAccess = Enum.GetName(typeof(AccessLevel), parentAccessLevel);
            }
            else
            {
                // The default comes from the user alone, not from the group.
                AccessLevel accessLevel = GetDefaultGroupAccess(user);
                groupAccess = Enum.GetName(typeof(AccessLevel), accessLevel);
            }
            return groupAccess;
        }
    }
}
