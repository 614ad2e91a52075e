/*
 * Marked DatabaseDocument, it maps string keys to LincenseObject entries on a
 * DevicePropertyDocument.
 */
using Crestron.Utilities;

namespace Crestron.Component.Models
{
    [DatabaseDocument]
    public class DeviceLicense : DevicePropertyDocument
    {
        public System.Collections.Generic.Dictionary<string, LincenseObject> Licenses { get; set; }
    }
}
