/*
 * Matches Crestron.Component.Models.UserTypes member for member, yet the two enums are distinct
 * types and need explicit casts between them.
 */
using System.ComponentModel;

namespace Crestron.Utilities.CustomAuthorization.Models
{
    public static class UserTypes
    {
        public enum UserTypeEnum
        {
            [Description("CRESTRON")]
            CRESTRON = 0,

            [Description("TENANT")]
            TENANT = 1
        }
    }
}
