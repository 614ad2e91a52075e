/*
 * One record of the access alert index that pairs a user and account with a group, an access level
 * and a minimum alert level, all held as strings.
 */
namespace Crestron.Utilities.SearchService
{
    public class AccessAlertUserRoleModel
    {
        public string id { get; set; }
        public string GroupId { get; set; }
        public string GroupName { get; set; }
        public string GroupParentId { get; set; }
        public string AccountId { get; set; }
        public string UserId { get; set; }
        public string AccessLevel { get; set; }
        public string MinAlertLevel { get;set; }

    }

}
