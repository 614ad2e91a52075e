/*
 * Looks up translation entries by property key and defines the entry and option types that the
 * dictionary holds.
 */
using System.Collections.Generic;

namespace Crestron.Utilities {
	public partial class Translations : ITranslationClient {
		/// <summary>
		/// Returns the label of the entry stored under property, or an empty string when the key is
		/// absent, and the entry created beforehand is replaced by TryGetValue.
		/// </summary>
		private string DoTheLookup(string property) {
			string returnedValue = string.Empty;
			TranslationEntry entry = new TranslationEntry();
			if (dictTranslationEntriesDic.TryGetValue(property, out entry)) {
				returnedValue = entry.label;
			}
			return returnedValue;
		}
		private Dictionary<string, TranslationEntry> dictTranslationEntriesDic = new Dictionary<string, TranslationEntry>();
		private object lockObj = new object();
	}
	public class TranslationsObject {
		public string id { get; set; }
		public Dictionary<string, TranslationEntry> dictTranslationEntries { get; set; }
	}
	public class TranslationEntry {
		public string id { get; set; }
		public string label { get; set; }
		public List<Option> options { get; set; }
	}
	public class Option {
		public string label { get; set; }
		public dynamic value { get; set; }
	}
}
