/*
 * Json.NET shape of a stored document listing one application's dynamic settings; Id maps to the
 * lowercase id field.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Crestron.Utilities.DynamicSettings
{
    public class CosmosDynamicSettingsDocument
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        public string ApplicationName { get; set; }

        public List<DynamicSetting> Settings { get; set; }
    }
}
