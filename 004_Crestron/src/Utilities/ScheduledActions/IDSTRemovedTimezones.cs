/*
 * Supplies DSTRemovedTimezone entries, either the full list or a single entry looked up by string
 * id.
 */
using System.Collections.Generic;

namespace Crestron.Utilities.ScheduledActions
{
    public interface IDSTRemovedTimezones
    {
        List<DSTRemovedTimezone> GetDSTRemovedTimezones();
        DSTRemovedTimezone GetDSTRemovedTimezone(string id);
    }
}
