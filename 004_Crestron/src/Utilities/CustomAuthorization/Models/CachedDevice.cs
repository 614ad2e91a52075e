/*
 * Cached device record that Newtonsoft maps to the lowercase JSON name "cid". Its account and
 * group links are nullable and may be absent.
 */
using Crestron.Component.Models;
using Newtonsoft.Json;
using System;

namespace Crestron.Utilities.CustomAuthorization.Models
{
    public class CachedDevice
    {
        [JsonProperty("cid")]
        public string Cid { get; set; }
        public System.Guid? AccountId { get; set; }
        public System.Guid? GroupId { get; set; }
        public string ParentCid { get; set; }
        public string Model { get; set; }
    }
}
