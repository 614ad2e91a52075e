/*
 * Base for entries held in GenericDictionary, giving each an IsDeleted flag marked DeviceReadonly.
 */
using Crestron.Utilities;
using Newtonsoft.Json;

namespace Crestron.Component.Models
{
    public class GenericDictionaryEntry : DevicePropertyDocument
    {
        [JsonProperty]
        [DeviceReadonly]
        public bool? IsDeleted { get; set; }
    }
}
