/*
 * Holds one product's API access details: the owner's first and last name, its API key and a
 * device webhook URL.
 */
namespace Crestron.Utilities.CustomAuthorization.Models
{
    public class APIAccessManagement
    {
        public string ProductName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string ApiKey { get; set; }
        public string DeviceWebHookUrl { get; set; }
    }
}
