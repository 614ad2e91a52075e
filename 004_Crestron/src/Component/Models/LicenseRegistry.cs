/*
 * Stores a list of License entries together with an option name, an option version and a system
 * key. Each License is a flat record of strings and nullable integers with no logic.
 */
using Crestron.Utilities;
using System.Collections.Generic;

namespace Crestron.Component.Models
{
    [DatabaseDocument]
    public class LicenseRegistry : DevicePropertyDocument
    {
        public List<License> Licenses { get; set; }
        public string LicenseOptionsName { get; set; }
        public string LicenseOptionsVersion { get; set; }

        public string SystemKey { get; set; }
    }

    public class License
    {
        public string Name { get; set; }
        public int? VendorId { get; set; }
        public int? ModuleId { get; set; }
        public string Info { get; set; }
        [DeviceReadonly]
        public int? Expiration { get; set; }
        public string Key { get; set; }
        public int? Count { get; set; }
        public string Status { get; set; }
    }
}
