/*
 * Auto-update schedule with the day and the time as unchecked strings and an optional poll
 * interval in an unstated unit.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Crestron.Utilities.Models.ObjectComponents.FeatureConfig.AutoUpdateSchedule
{
    public class AutoUpdateSchedule
    {
        public string DayOfWeek { get; set; }

        public string TimeOfDay { get; set; }

        public int? PollInterval { get; set; }
    }
}
