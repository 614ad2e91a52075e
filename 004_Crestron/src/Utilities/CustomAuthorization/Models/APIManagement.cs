/*
 * Holds an API management record: product, owner name, email and key, plus a nullable enabled flag
 * where null means not set.
 */
namespace Crestron.Utilities.CustomAuthorization.Models
{
    public class APIManagement
    {
        public string ProductName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string ApimEmailAddress { get; set; }
        public string ApiKey { get; set; }
        public bool? IsApiEnabled { get; set; }
    }
}
