/*
 * Describes an account's branding image by path, size and format, all kept as strings.
 */
namespace Crestron.Utilities.CustomAuthorization.Models
{
    public class AccountBranding
    {
        public string ImagePath { get; set; }
        public string ImageSize { get; set; }
        public string ImageFormat { get; set; }
    }
}
