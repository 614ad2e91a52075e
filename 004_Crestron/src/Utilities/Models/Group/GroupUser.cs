/*
 * Group membership for one user: a principal name plus an optional access level and an optional
 * minimum alert level. Both are nullable, so an unset value is distinct from Viewer or None, which
 * are zero.
 */
namespace Crestron.Utilities.Models.Group
{
    public class GroupUser
    {
        public enum accessLevel : int
        {
            Viewer = 0,
            Tech = 1,
            Administrator = 2,
            Inherit = 3,
            Hidden = 4
        };

        public enum minAlertLevel : int
        {
            None = 0,
            Notice = 1,
            Warning = 2,
            Error = 3,
            Critical = 4,
            Inherit = 5
        }
        
        public string UserPrincipalName { get; set; }

        public accessLevel? AccessLevel { get; set; }

        public minAlertLevel? MinAlertLevel { get; set; }

    }
}
