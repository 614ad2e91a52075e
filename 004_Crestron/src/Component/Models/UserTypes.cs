/*
 * Nests UserTypeEnum in a static class; its Description attributes hold uppercase labels equal to
 * each member name.
 */
using System.ComponentModel;

namespace Crestron.Component.Models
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
