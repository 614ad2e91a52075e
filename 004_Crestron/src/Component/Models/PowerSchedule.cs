/*
 * Weekly power schedule with one optional ScheduleTime per day. PowerSchedule.SanitizeDependencies
 * forwards to each day that is set, and each day clears its times when it is not enabled.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Crestron.Component.Models
{
    public class PowerSchedule
    {
        public ScheduleTime Monday { get; set; }

        public ScheduleTime Tuesday { get; set; }

        public ScheduleTime Wednesday { get; set; }

        public ScheduleTime Thursday { get; set; }

        public ScheduleTime Friday { get; set; }

        public ScheduleTime Saturday { get; set; }

        public ScheduleTime Sunday { get; set; }

        public void SanitizeDependencies()
        {
            if (Monday != null) Monday.SanitizeDependencies();
            if (Tuesday != null) Tuesday.SanitizeDependencies();
            if (Wednesday != null) Wednesday.SanitizeDependencies();
            if (Thursday != null) Thursday.SanitizeDependencies();
            if (Friday != null) Friday.SanitizeDependencies();
            if (Saturday != null) Saturday.SanitizeDependencies();
            if (Sunday != null) Sunday.SanitizeDependencies();
        }
    }

    public class ScheduleTime
    {
        public bool? IsEnabled { get; set; }

        public string OnTime { get; set; }

        public string OffTime { get; set; }

        public void SanitizeDependencies()
        {
            // A null IsEnabled counts as disabled, so both times are dropped. OnTime and OffTime
            // are free-form strings and are not checked for format.
            if (IsEnabled == null || !IsEnabled.Value)
            {
                this.OnTime = null;
                this.OffTime = null;
            }
        }
    }
}
