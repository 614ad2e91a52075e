/*
 * Translates activity logs using TranslationEntry mappings; PrepareActivityLogDisplayText takes
 * its entries as a plain object, while the other two take a typed string-keyed dictionary.
 */
using Crestron.Component.Models;
using System.Collections.Generic;

namespace Crestron.Utilities
{
    public interface ITranslationClient
    {
        List<ActivityLog> PrepareActivityLogDisplayText(List<ActivityLog> activityLogs, object dictTranslationEntries, ILog Log);
        ActivityLog TranslateActivityLog(ActivityLog activityLog, IDictionary<string, TranslationEntry> translateMapping, ILog log);
        List<ActivityLog> TranslateActivityLogs(List<ActivityLog> activityLogs, IDictionary<string, TranslationEntry> translateMapping, ILog log);
    }
}
