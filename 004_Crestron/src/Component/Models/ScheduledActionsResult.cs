using System;
using System.Collections.Generic;

namespace Crestron.Component.Models
{
    /// <summary>
    /// Represents the result of a choosen device scheduled action 
    /// </summary>
    public class ScheduledActionsResult
    {
        /// <summary>
        /// Action names are matched case-insensitively, so keys that differ only in case refer to
        /// one entry, and adding both throws. A dictionary assigned through the setter keeps its
        /// own comparer.
        /// </summary>
        public ScheduledActionsResult()
        {
            Result = new Dictionary<string, ActionsStatus>(StringComparer.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Scheduled actions result dictionary with <see cref="ActionsStatus"/>
        /// </summary>
        public Dictionary<string, ActionsStatus> Result { get; set; }
    }

    /// <summary>
    /// IsSuccessful is a plain bool, so it reads false both for a failed run and when no outcome
    /// was set. LastRunTime is null when no run time is known.
    /// </summary>
    public class ActionsStatus
    {
        /// <summary>
        /// Last time the choosen schedule action ran
        /// </summary>
        public DateTime? LastRunTime { get; set; }
        /// <summary>
        /// Is the choosen schedule action successful
        /// </summary>
        public bool IsSuccessful { get; set; }
    }
}
