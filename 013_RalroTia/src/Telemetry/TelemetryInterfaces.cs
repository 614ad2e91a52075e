using System.Threading;
using System.Threading.Tasks;
using RalroTia.Models.Notification;

namespace RalroTia.Telemetry
{
    public interface IEventTelemetryHandler
    {
        void Handle(FirmwareChanged notification);
        void Handle(FirmwareChangeFailed notification);
        void Handle(FeatureApplied notification);
        void Handle(FeatureApplyFailed notification);
        void Handle(FramingChanged notification);
        void Handle(AppStatus notification);
    }

    public interface IAppTelemetryManager
    {
        Task StartAsync(CancellationToken ct);
        void Suspend();
        void Resume();
    }

    /// <summary>
    /// Meeting software the room runs, from the UC-Engine image type.
    /// </summary>
    public enum RoomMode
    {
        Unknown = 0,
        MsTeamsRoom = 1,
        ZoomRooms = 2,
    }
}
