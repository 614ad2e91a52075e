/*
 * Translates activity log entries using a translation mapping, either one entry or a whole list in
 * parallel. Both paths look up the old-value label, new-value label and setting-changed text from
 * the mapping and pass them, with the mapping and log, to InternalTransLateActivityLog, which
 * translates each entry.
 */
using Crestron.Component.Models;
using Crestron.Utilities.Helpers;
using Microsoft.Azure.Documents.SystemFunctions;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Crestron.Utilities {
  public partial class Translations : ITranslationClient {
    public ActivityLog TranslateActivityLog(
      ActivityLog activityLog,
      IDictionary<string, TranslationEntry> translateMapping,
      ILog log) {
      // A null mapping skips all lookups and returns the same entry untouched.
      if (translateMapping != null) {
        var oldValueLabel = translateMapping.TryGetTranslatedPropertyText("oldvaluelabel");
        var newValueLabel = translateMapping.TryGetTranslatedPropertyText("newvaluelabel");
        var settingChanged = translateMapping.TryGetTranslatedPropertyText("SettingChanged");

        activityLog = InternalTransLateActivityLog(activityLog, translateMapping, log, oldValueLabel, newValueLabel,
          settingChanged);
      }

      return activityLog;
    }

    public List<ActivityLog> TranslateActivityLogs(
      List<ActivityLog> activityLogs,
      IDictionary<string, TranslationEntry> translateMapping,
      ILog log) {
      // Each result is stored at the index of its input entry, so the input order is kept.
      var convertedActivityLog = new List<ActivityLog>(new ActivityLog[activityLogs.Count]);
      // The three labels are looked up once, before the loop, and shared by every parallel
      // iteration.
      var oldValueLabel = translateMapping.TryGetTranslatedPropertyText("oldvaluelabel");
      var newValueLabel = translateMapping.TryGetTranslatedPropertyText("newvaluelabel");
      var settingChanged = translateMapping.TryGetTranslatedPropertyText("SettingChanged");

      // The third lambda parameter is the zero-based position in activityLogs, so the entry at
      // position 2 lands in slot 2 whichever thread finishes first.
      Parallel.ForEach(activityLogs, (a, state, i) => {
        var tempLog = InternalTransLateActivityLog(a, translateMapping, log, oldValueLabel, newValueLabel,
          settingChanged);
        // List<T> is not thread-safe, so each write from the parallel loop must hold this lock.
        lock (convertedActivityLog) {
          convertedActivityLog[(int)i] = tempLog;
        }
      });

      // Parallel.ForEach returns only after every iteration ends, so each slot is filled here.
      return convertedActivityLog;
    }
  }
}
