using System.Collections.Generic;

namespace Crestron.Utilities.DictionaryComponents.Interfaces
{
    public interface IDictionaryModel<TKey, TValue>
    {
        /// <summary>
        /// KeyValuePair is immutable; to change the key or value, assign a new pair.
        /// </summary>
        KeyValuePair<TKey, TValue> Model { get; set; }
    }
}
