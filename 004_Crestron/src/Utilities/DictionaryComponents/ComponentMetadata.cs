/*
 * Holds a runtime Type, a name and a has-dictionary-entries flag.
 */
using System;

namespace Crestron.Utilities.DictionaryComponents
{
    public class ComponentMetadata
    {
        public Type Type { get; set; }
        public string Name { get; set; }
        public bool HasDictionaryEntries { get; set; }
    }
}
