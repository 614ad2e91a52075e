/*
 * Shape of a stored dictionary entry: an optional id, the type tag, one key-value pair, a delete
 * flag and the store's _etag. DeviceDocumentModel adds the cid that queries filter on.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Crestron.Utilities.DictionaryComponents.Models
{
    public class DictionaryModelBase<TKey, TValue>: Interfaces.IDictionaryModel<TKey, TValue>
    {
        public Guid? id { get; set; }
        public string PropertyType { get; set; }

        public KeyValuePair<TKey,TValue> Model { get; set; }
        
        [JsonProperty]
        [DeviceReadonly]
        public bool? IsDeleted { get; set; }
        
        [JsonProperty(PropertyName = "_etag")]
        public string ETag { get; set; }
        
    }

    public class DeviceDocumentModel<TKey,TValue> : DictionaryModelBase<TKey, TValue>
    {
        
        public string cid { get; set; }
        
    }

}
