/*
 * Resolves a user's access level by walking up a group hierarchy. A group's level for the user is
 * used unless it is Inherit or absent, in which case the parent group is checked next. Matched
 * groups are removed from the list as the walk goes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Crestron.Utilities.CustomAuthorization.Interfaces;
using Crestron.Utilities.Models.AccessLevel;
using Microsoft.Azure;

namespace Crestron.Utilities.CustomAuthorization.Helpers
{
    public partial class GroupAuthorization : IValidation, IUserRole
    {
        private static AccessLevel? GetAccessLevel(List<dynamic> groups, string parentGroupId, AccessLevel? accessLevel, string userId)
        {
            var resultAccessLevel = new AccessLevel();
            var groupParentId = "";

            // A concrete level ends the walk, so a level found in a child group is returned by the
            // next recursive call. For example, Inherit in group B leads to its parent A; Read in
            // A is returned unchanged.
            if (accessLevel != null && accessLevel != AccessLevel.Inherit) { return accessLevel; }

            accessLevel = null;

            for (var i = 0; i < groups.Count; i++)
            {
                if (groups[i].id.ToString() != parentGroupId) continue;
                if (groups[i].GroupUsers != null)
                {
                    foreach (var t in groups[i].GroupUsers)
                    {
                        // User names are compared case-insensitively.
                        if (string.IsNullOrEmpty(t.UserPrincipalName.ToString()) || t.UserPrincipalName.ToString().ToLower() != userId.ToLower()) continue;

                        // If parsing fails, the out value is the enum's default, and that value is
                        // still assigned.
                        Enum.TryParse(t.AccessLevel.ToString(), out resultAccessLevel);
                        accessLevel = resultAccessLevel;

                        break;
                    }
                }

                groupParentId = groups[i].GroupParentId == null ? "" : groups[i].GroupParentId.ToString();

                // remove last group from the list
                groups.RemoveAll(x => x.id == groups[i].id);

                // recursive to check parent group access level
                accessLevel = GetAccessLevel(groups, groupParentId, accessLevel, userId);

                break;
            }

            // Null when no group matches parentGroupId or the user has no level anywhere up the
            // chain.
            return accessLevel;
        }
    }
}
