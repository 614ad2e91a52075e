/*
 * Shape of the reference document read by DSTRemovedTimezonesHelper: a document id and a list of
 * timezones, each with adjustment rules whose start and end dates may be missing.
 */
using System;
using System.Collections.Generic;

namespace Crestron.Utilities.ScheduledActions
{
    public class DSTRemovedTimezones
    {
        public string id { get; set; }
        public List<DSTRemovedTimezone> Timezones { get; set; }
    }

    public class DSTRemovedTimezone
    {
        public string Id { get; set; }
        public List<DSTRemovedAdjustmentRules> AdjustmentRules { get; set; }
    }

    public class DSTRemovedAdjustmentRules
    {
        public DateTime? DateStart { get; set; }
        public DateTime? DateEnd { get; set; }
    }
}
