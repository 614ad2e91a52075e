/*
 * Json.NET shape of the feedback document the listener keeps per machine and application; Id maps
 * to id, ETag maps to _etag, and LastModified is set in UTC before each write.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Crestron.Utilities.DynamicSettings
{
    public class CosmosDynamicSettingsFeedbackDocument
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        public string MachineName { get; set; }

        public string ApplicationName { get; set; }

        public List<DynamicSetting> Settings { get; set; }

        public DateTime? LastModified { get; set; }

        [JsonProperty(PropertyName = "_etag")]
        public string ETag { get; set; }
    }
}
