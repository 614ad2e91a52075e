using Crestron.Utilities.CustomAuthorization.Interfaces;
using Crestron.Utilities.Models.Group;

namespace Crestron.Utilities.CustomAuthorization.Helpers
{
    public partial class GroupAuthorization : IValidation, IUserRole
    {
        public GroupAuthorization()
        {

        }
    }

    /// <summary>
    /// Role and Permissions stay null until assigned, so check Permissions before iterating it.
    /// </summary>
    public class RolePermissions
    {
        public string Role { get; set; } // The role defined for a given user
        public string[] Permissions { get; set; } // Applicable permissions defined by the role
    }
}
