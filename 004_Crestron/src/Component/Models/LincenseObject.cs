/*
 * One license entry: key, status, expiry as a string, licensed features, and a nullable deletion
 * flag.
 */
namespace Crestron.Component.Models
{
    public class LincenseObject
    {
        public string LicenseKey { get; set; }

        public string Status { get; set; }

        public string ExpirationDate { get; set; }

        public string[] LicensedFeatures { get; set; }

        public bool? IsDeleted { get; set; }
    }
}
