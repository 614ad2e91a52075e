using Microsoft.Extensions.Logging;

using Obrotec.Sdk;
using Obrotec.Sdk.Models;
using Obrotec.Logging;
using RalroTia.Logging;
using RalroTia.Models.Notification;
using RalroTia.Utils;

namespace RalroTia.Telemetry;

/// <summary>
/// Service to send app telemetry such as app startup status regularly.
/// </summary>
public class AppTelemetryManager : IAppTelemetryManager
{
    // NOTE: Be conservative when decreasing the interval due to high telemetry volume
    private readonly static TimeSpan UPDATE_LOOP_INTERVAL = TimeSpan.FromSeconds(60);

    // Send telemetry twice per day
    // NOTE: Be conservative when decreasing the interval due to high telemetry volume
    private readonly static TimeSpan SEND_APPSTATUS_INTERVAL = TimeSpan.FromHours(12);

    readonly ILogger _logger;
    readonly ISdk _sdk;
    readonly IEventTelemetryHandler _telemetryHandler;

    bool _suspended;
    DateTime _appStatusNextUpdate;

    public AppTelemetryManager(
        ISdk sdk,
        IEventTelemetryHandler telemetryHandler,
        ILogger<AppTelemetryManager>? logger = default)
    {
        _logger = logger ?? LogFactory.CreateLogger<AppTelemetryManager>();
        _sdk = sdk;
        _telemetryHandler = telemetryHandler;

        _suspended = false;
        // Starting at "now" makes the first status go out on the first timer tick, about 60
        // seconds after start.
        _appStatusNextUpdate = DateTime.UtcNow;
    }

    /// <summary>
    /// Start the service update loop.
    /// </summary>
    /// <param name="ct">CancellationToken</param>
    /// <returns>Task</returns>
    public async Task StartAsync(CancellationToken ct)
    {
        AsyncId.Set("TelemetryManager");
        using var timer = new PeriodicTimer(UPDATE_LOOP_INTERVAL);

        _logger.LogDebug("{ServiceName} started.", nameof(AppTelemetryManager));

        // If cancellation arrives during the wait, WaitForNextTickAsync throws
        // OperationCanceledException out of StartAsync. The "stopped" log is reached only when the
        // token is seen cancelled before waiting.
        while (!ct.IsCancellationRequested && await timer.WaitForNextTickAsync(ct))
        {
            // The timer keeps ticking while suspended. A send that fell due during suspension goes
            // out on the first tick after Resume.
            if (!_suspended && DateTime.UtcNow >= _appStatusNextUpdate)
            {
                try
                {
                    // The next time is scheduled before sending, so a failed send waits the full
                    // 12 hours instead of retrying every 60-second tick.
                    _appStatusNextUpdate = DateTime.UtcNow.Add(SEND_APPSTATUS_INTERVAL);
                    await SendTelemetryAppStatus(ct);
                }
                catch (OperationCanceledException) { /* Ignore */ }
                catch (Exception ex)
                {
                    ErrorHandler.LogException(_logger, ex, nameof(AppTelemetryManager));
                }
            }
        }

        _logger.LogDebug("{ServiceName} stopped.", nameof(AppTelemetryManager));
    }

    /// <summary>
    /// Temporarily suspend service updates, e.g. while firmware updates are in progress.
    /// </summary>
    public void Suspend()
    {
        _suspended = true;
        _logger.LogDebug("{ServiceName} suspended.", nameof(AppTelemetryManager));
    }

    /// <summary>
    /// Resume service updates after suspension, e.g. after firmware updates are complete.
    /// </summary>
    public void Resume()
    {
        _suspended = false;
        _logger.LogDebug("{ServiceName} resumed.", nameof(AppTelemetryManager));
    }

    async Task SendTelemetryAppStatus(CancellationToken ct)
    {
        var availableCameras = GetAvailableCameras();
        // All devices are queried concurrently. If any query throws, WhenAll throws and nothing is
        // sent for that cycle.
        var infoTasks = availableCameras.Select(d => GetTelemetryDeviceInfo(d, ct)).ToList();
        var deviceInfo = await Task.WhenAll(infoTasks);

        _telemetryHandler.Handle(new AppStatus(deviceInfo));
    }

    static async Task<DeviceInfo> GetTelemetryDeviceInfo(IDevice device, CancellationToken ct)
    {
        Result<FirmwareVersion> fwVersionResult = await device.GetFirmwareVersion(ct);

        // Firmware and framing are queried one after the other for each device. A failed framing
        // query becomes null, which is serialized later as an empty string.
        Result<FramingMode> framingModeResult = await device.GetFramingMode(ct);

        return new DeviceInfo(
            Id: device.Id,
            Serial: device.Serial,
            ConnectionType: device.ConnectionType,
            Model: device.Model,
            FirmwareVersion: fwVersionResult.Value,
            FramingMode: framingModeResult.IsSuccess ? framingModeResult.Value : null
        );
    }

    List<IDevice> GetAvailableCameras()
    {
        return _sdk.GetMonitoredDevices().Values.ToList();
    }
}
