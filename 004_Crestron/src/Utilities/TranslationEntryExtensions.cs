using System.Collections.Generic;
using System.Linq;

namespace Crestron.Utilities
{
    /// <summary>
    /// Lookups in the translation map that never throw for a missing key.
    /// </summary>
    public static class TranslationEntryExtensions
    {
        /// <summary>
        /// The label of the entry for property; an empty string when there is none.
        /// </summary>
        public static string TryGetTranslatedPropertyText(this IDictionary<string, TranslationEntry> translations, string property)
        {
            if (translations == null || property == null || !translations.TryGetValue(property, out var entry) || entry == null)
                return string.Empty;
            return entry.label;
        }

        /// <summary>
        /// The label of the option whose value reads as the given value; null when there is none.
        /// </summary>
        public static string TryGetTranslatedPropertyOptionText(this TranslationEntry entry, string property, object value)
        {
            var text = value?.ToString();
            return entry?.options?.FirstOrDefault(o => o != null && (object)o.value != null && o.value.ToString() == text)?.label;
        }
    }
}
