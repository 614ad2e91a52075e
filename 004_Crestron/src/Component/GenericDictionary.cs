/*
 * Keyed collection of GenericDictionaryEntry objects that stamps each added entry's PropertyType
 * with its runtime class name and lets an added duplicate key replace the earlier entry rather
 * than throw.
 */
using Crestron.Component.Models;
using System.Collections.Generic;

namespace Crestron.Component.Models
{
    public class GenericDictionary<TKey, TValue> : Dictionary<TKey, TValue> where TValue : GenericDictionaryEntry
    {
        readonly string DictionaryEntryType;
        readonly string KeyName;


        public GenericDictionary() : base()
        {
        }

        public GenericDictionary(string type)
            : base()
        {
            DictionaryEntryType = type;
        }

        public void Add(TKey key, TValue item)
        {
            if (item != null)
            {
                item.PropertyType = item.GetType().Name;
            }
            // Uses the indexer instead of the base Add, so adding key "a" twice leaves only the
            // second item.
            this[key] = item;
        }

        public IEnumerable<TValue> Get()
        {
            foreach (TValue item in Values)
            {
                yield return item;
            }
        }

    }

}
