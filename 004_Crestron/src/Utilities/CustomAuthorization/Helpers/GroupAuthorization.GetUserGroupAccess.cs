/*
 * Works out the name of the access level a user holds on one group. Global and partner
 * administrators get Administrator at once; anyone else has the group read through a cache that
 * queries the Groups collection on a miss. An AccessAlert record matching both the group and the
 * user supplies the user's level and replaces the group's member list. The user is then looked up
 * among the members: a match's level is returned unless it is Inherit, and a missing match falls
 * back to the parent group or to a default level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Crestron.Utilities.CustomAuthorization.Interfaces;
using Crestron.Utilities.Models;
using Crestron.Utilities.Models.AccessLevel;
using Newtonsoft.Json;
using Crestron.Utilities.Models.Group;
using Crestron.Utilities;
using Microsoft.Azure.Documents;

namespace Crestron.Utilities.CustomAuthorization.Helpers
{
    public partial class GroupAuthorization : IValidation, IUserRole
    {

        public static string GetUserGroupAccess(dynamic user, string groupId)
        {
            string roleOfUser = user.Role;
            dynamic groupUser = null;

            //First check if the user is an GlobalAdmin or a PartnerAdmin
            if(roleOfUser.ToLower() == nameof(AllUserRoles.GlobalAdministrator).ToLower() || roleOfUser.ToLower() == nameof(AllUserRoles.PartnerAdmin).ToLower())
            {
                return nameof(AccessLevel.Administrator);
            }


            // The cache key holds the raw group id inside quotes, while the query below uses the
            // escaped id.
            string accountDb_group = "accountdb-Groups-'" + groupId + "'";

            var CachedGroup = CacheProvider.CacheService("StaticCacheConnectionString").GetOrAddValue<dynamic>(accountDb_group,

                               () =>
                               {
                                   string groupQuery = "select * from Groups g Where g.id ='" + EscapeQueryValue(groupId) + "'";
                                   return CrestronAuthorizeDIResolver.AccountDB.Get<dynamic>("Groups", groupQuery).ToList().FirstOrDefault();
                               });


            if (CachedGroup!= null)
            {

                string sQuery = "select * from AccessAlert g Where g.GroupId ='{0}' and g.UserId='{1}'";

                string grid = groupId;

                // Both values are escaped before being placed inside the quoted literals of the
                // query.
                string sqlQuerytest = string.Format(sQuery, EscapeQueryValue(grid), EscapeQueryValue(Convert.ToString(user.id)));

                dynamic test = CrestronAuthorizeDIResolver.AccountDB.Get<dynamic>("AccessAlert", sqlQuerytest).ToList().FirstOrDefault();

                if (test != null)
                {
                    List<GroupUser> userGroup = new List<GroupUser>();
                    GroupUser newgroupUser = new GroupUser()
                    {

                        UserPrincipalName = test.UserId,
                        AccessLevel = (GroupUser.accessLevel)Enum.Parse(typeof(GroupUser.accessLevel), test.AccessLevel),
                        MinAlertLevel = (GroupUser.minAlertLevel)Enum.Parse(typeof(GroupUser.minAlertLevel), test.MinAlertLevel)
                    };
                    userGroup.Add(newgroupUser);

                    // The round trip through JSON turns the typed list into a dynamic array, so
                    // the loop below can read it the same way as stored member lists.
                    CachedGroup.GroupUsers = JsonConvert.DeserializeObject(JsonConvert.SerializeObject(userGroup));
                }
            }

            //Now check whether the user is part of the group or not
            if (CachedGroup != null && CachedGroup.GroupUsers != null)
            {
                foreach (var groupUsr in CachedGroup.GroupUsers)
                {
                    // The match ignores case, so "User@x" matches "user@x".
                    if (!string.IsNullOrEmpty(groupUsr.UserPrincipalName.ToString()) && groupUsr.UserPrincipalName.ToString().ToLower() == user.id.ToLower())
                    {
                        groupUser = groupUsr;
                        break;
                    }
                }
            }

            //Now check the user's permission for the group he's part of
            if (groupUser == null)
            {
                if (CachedGroup != null && CachedGroup.GroupParentId != null)
                {
                    roleOfUser = GetAccessLevelOfParentGroup(user, CachedGroup);
                }
                else
                {
                    roleOfUser = Enum.GetName(typeof(AccessLevel), GetDefaultGroupAccess(user));
                }
            }
            else
            {
                AccessLevel newvar = default(AccessLevel);
                // If parsing fails, newvar keeps default(AccessLevel) and that value is returned.
                Enum.TryParse(groupUser.AccessLevel.ToString(), out newvar);

                if (newvar == AccessLevel.Inherit)
                {
                    roleOfUser = GetAccessLevelOfParentGroup(user, CachedGroup);
                }
                else
                {
                    roleOfUser = Enum.GetName(typeof(AccessLevel), newvar);
                }
            }

            return roleOfUser;
        }

        private static string EscapeQueryValue(string value)
        {
            // Backslashes are doubled first so the backslash added before each quote is not
            // doubled as well; for example, a'b becomes a\'b.
            return value?.Replace("\\", "\\\\").Replace("'", "\\'");
        }
    }
}
