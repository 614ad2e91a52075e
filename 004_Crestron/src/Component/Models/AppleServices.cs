/*
 * Database document for Apple service settings; its only content is the nested HomeKit
 * configuration.
 */
using Crestron.Component.Models;
using Crestron.Utilities;
using Newtonsoft.Json.Converters;

namespace Crestron.Component.Models
{

    [DatabaseDocument]
    public class AppleServices : DevicePropertyDocument
    {
        public AppleHomeKit AppleHomeKit { get; set; }
    }
}
