/*
 * Carries a meeting's live state as plain values: times and durations stay strings, and every flag
 * is a nullable bool, so an absent JSON member reads as null rather than false.
 */
namespace Crestron.Component.Models
{
    public class ExtendedData
    {
        public string MeetingState { get; set; }
        public string ScheduledDuration { get; set; }
        public bool? MeetingStarted { get; set; }
        public string ActualStartTime { get; set; }
        public bool? CheckedIn { get; set; }
        public string CheckInTime { get; set; }
        public string CheckInType { get; set; }
        public bool? NoShow { get; set; }
        public bool? CheckedOut { get; set; }
        public string ActualDuration { get; set; }
        public string ActualEndTime { get; set; }
    }
}
