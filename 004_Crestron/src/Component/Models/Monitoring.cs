/*
 * Models a monitoring snapshot as nested data classes. Monitoring groups room status, scheduling
 * and Fusion status types from another namespace, and the current meeting. Meeting wraps Current,
 * which holds one meeting's identifiers, times, organizer, privacy level, flags, attendee list and
 * extended data.
 */
using System.Collections.Generic;

namespace Crestron.Component.Models
{    
    public class Monitoring
    {
        public RoomStatus RoomStatus { get; set; }

        public Components.SchedulingPanel.Monitoring.Scheduling.Scheduling Scheduling { get; set; }

        public Components.SchedulingPanel.Monitoring.Fusion.Fusion Fusion { get; set; }

        public Meeting Meeting { get; set; }
    }

    public class RoomStatus
    {
        public string OccupancySource { get; set; }

        public string OccupancyStatus { get; set; }

        public string State { get; set; }
    }

    public class Attendees
    {
        public string AttendeeName { get; set; }

        /// <summary>
        /// Nullable, so an attendee whose required flag is absent stays distinct from one marked
        /// false.
        /// </summary>
        public bool? Required { get; set; }
    }

    public class Current
    {
        public string ReservationType { get; set; }

        public string MeetingId { get; set; }

        public string MeetingSeriesMasterId { get; set; }

        public List<Attendees> Attendees { get; set; }

        public string CheckInStatus { get; set; }

        /// <summary>
        /// Start and end times are plain strings; nothing here parses them or checks their format.
        /// </summary>
        public string EndTime { get; set; }

        public string Organizer { get; set; }

        public string PrivacyLevel { get; set; }

        public bool? Recurring { get; set; }

        public bool? Scheduled { get; set; }

        public string StartTime { get; set; }

        public string Subject { get; set; }

        public ExtendedData ExtendedData { get; set; }
    }

    public class Meeting
    {
        public Current Current { get; set; }
    }
}
