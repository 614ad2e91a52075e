using RalroTia.Extensions;
using RalroTia.Logging;
using RalroTia.Models;
using RalroTia.Models.Notification;
using RalroTia.Telemetry;
using RalroTia.Utils;
using Obrotec.Device.Model;
using Obrotec.Logging;
using Obrotec.Sdk;
using Obrotec.Sdk.Models;

namespace RalroTia.Services;

public interface ISoftwareUpdater
{
    Task StartAsync(CancellationToken ct);
    void Suspend();
    void Resume();
    DateTime GetNextUpdateTime(bool force = false);
    void SetNextUpdateTime(DateTime nextUpdateTime);
}

/// <summary>
/// Runs the scheduled camera update: on the configured days of week at the configured hour (local
/// time) plus a random start delay, the configured feature toggles are applied to every connected
/// camera. An hour of -1 disables the schedule.
/// </summary>
public class SoftwareUpdater : ISoftwareUpdater
{
    private static readonly TimeSpan UPDATE_LOOP_INTERVAL = TimeSpan.FromSeconds(60);

    private readonly ILogger _logger;
    private readonly ISdk _sdk;
    private readonly IEventTelemetryHandler _telemetryHandler;
    private readonly object _lock = new();
    private DateTime _nextUpdateTime = DateTime.MinValue;
    private bool _suspended;

    public SoftwareUpdater(ISdk sdk, IEventTelemetryHandler telemetryHandler, ILogger<SoftwareUpdater>? logger = default)
    {
        _logger = logger ?? LogFactory.CreateLogger<SoftwareUpdater>();
        _sdk = sdk;
        _telemetryHandler = telemetryHandler;
    }

    public async Task StartAsync(CancellationToken ct)
    {
        AsyncId.Set("SoftwareUpdater");
        SetNextUpdateTime(Config.SoftwareUpdateOnStartup ? DateTime.Now : GetNextUpdateTime(force: true));
        using var timer = new PeriodicTimer(UPDATE_LOOP_INTERVAL);

        _logger.LogDebug("{ServiceName} started.", nameof(SoftwareUpdater));
        while (!ct.IsCancellationRequested && await timer.WaitForNextTickAsync(ct))
        {
            if (_suspended || DateTime.Now < GetNextUpdateTime())
                continue;

            SetNextUpdateTime(GetNextUpdateTime(force: true));
            try
            {
                await UpdateDevices(ct);
            }
            catch (OperationCanceledException) { /* Ignore */ }
            catch (Exception ex)
            {
                ErrorHandler.LogException(_logger, ex, nameof(SoftwareUpdater));
            }
        }
        _logger.LogDebug("{ServiceName} stopped.", nameof(SoftwareUpdater));
    }

    public void Suspend()
    {
        _suspended = true;
        _logger.LogDebug("{ServiceName} suspended.", nameof(SoftwareUpdater));
    }

    public void Resume()
    {
        _suspended = false;
        _logger.LogDebug("{ServiceName} resumed.", nameof(SoftwareUpdater));
    }

    /// <summary>
    /// Returns the time already set while it lies ahead, unless force is given; otherwise the next
    /// scheduled time after now. No days configured means every day; DateTime.MaxValue means the
    /// schedule is disabled.
    /// </summary>
    public DateTime GetNextUpdateTime(bool force = false)
    {
        lock (_lock)
        {
            if (!force && _nextUpdateTime > DateTime.Now)
                return _nextUpdateTime;
        }

        var hourOfDay = Config.SoftwareUpdateHourOfDay;
        if (hourOfDay < 0)
            return DateTime.MaxValue;

        var days = Config.SoftwareUpdateDaysOfWeek;
        var now = DateTime.Now;
        for (var day = 0; day <= 7; day++)
        {
            var candidate = now.Date.AddDays(day).AddHours(hourOfDay);
            if (candidate > now && (days.Count == 0 || days.Contains(candidate.DayOfWeek)))
                return candidate.AddSeconds(Random.Shared.Next(0, Math.Max(0, Config.SoftwareUpdateRandomStartSeconds) + 1));
        }
        return DateTime.MaxValue;
    }

    public void SetNextUpdateTime(DateTime nextUpdateTime)
    {
        lock (_lock)
        {
            _nextUpdateTime = nextUpdateTime;
        }
        _logger.LogInformation("Next software update: {NextUpdateTime:yyyy-MM-dd HH:mm:ss}.", nextUpdateTime);
    }

    private async Task UpdateDevices(CancellationToken ct)
    {
        if (!Config.FeatureUpdateEnabled)
            return;

        foreach (var device in _sdk.GetMonitoredDevices().Values.Where(d => d.Manufacturer == Manufacturer.Obrotec))
        {
            var firmwareVersion = (await device.GetFirmwareVersion(ct)).Value;
            foreach (var (feature, result) in await ApplyDeviceFeatureToggles(_logger, device, ct))
            {
                if (result.IsSuccess)
                    _telemetryHandler.Handle(FeatureApplied.Create(device, firmwareVersion, feature.ToString()));
                else
                    _telemetryHandler.Handle(FeatureApplyFailed.Create(device, firmwareVersion, feature.ToString(), result.Message));
            }
        }
    }

    /// <summary>
    /// Sets the framing mode of each configured feature toggle on the camera, in ascending order,
    /// so a later toggle wins.
    /// </summary>
    public static async Task<IReadOnlyList<(CameraFeatureToggle Feature, Result Result)>> ApplyDeviceFeatureToggles(ILogger logger, IDevice device, CancellationToken ct)
    {
        var results = new List<(CameraFeatureToggle, Result)>();
        foreach (var feature in Config.OrderedListOfFlags(Config.FeatureToggles))
        {
            var result = await device.SetFramingMode(feature.ToFramingValue(), ct);
            if (result.IsSuccess)
                logger.LogInformation("Feature {Feature} applied to {DeviceId}.", feature, device.Id);
            else
                logger.LogWarning("Feature {Feature} failed on {DeviceId}. {StatusCode}: {Message}", feature, device.Id, result.StatusCode, result.Message);
            results.Add((feature, result));
        }
        return results;
    }
}
