/*
 * Defines four meeting command kinds, from Reservation (0) to AnonymousCheckIn (3).
 */
namespace Crestron.Utilities.Models.ObjectComponents.SchedulingPanel.Commands.Scheduling.RemoteMeetingCommand
{
    public enum MeetingCommandType
    {
        Reservation,
        ReservationNamedCheckIn,
        NamedCheckIn,
        AnonymousCheckIn
    }
}
