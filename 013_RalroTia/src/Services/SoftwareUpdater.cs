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
/// time) plus a random start delay, every connected camera gets the firmware of the configured
/// channel where its own differs, then the configured feature toggles. An hour of -1 disables the
/// schedule.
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
            lock (_lock)
            {
                if (_suspended || DateTime.Now < _nextUpdateTime)
                    continue;
            }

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
        foreach (var device in _sdk.GetMonitoredDevices().Values.Where(d => d.Manufacturer == Manufacturer.Obrotec))
        {
            var firmwareVersion = await UpdateFirmware(device, ct);
            if (!Config.FeatureUpdateEnabled)
                continue;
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
    /// Applies the firmware found for the camera's model on the configured channel when its version
    /// differs from the camera's. Returns the camera's firmware version afterwards.
    /// </summary>
    private async Task<FirmwareVersion> UpdateFirmware(IDevice device, CancellationToken ct)
    {
        var current = (await device.GetFirmwareVersion(ct)).Value;
        var found = await _sdk.GetFirmware(device.Model, Config.FirmwareUpdateChannel, ct);
        if (!found.IsSuccess)
        {
            _logger.LogWarning("No firmware for {DeviceId}. {StatusCode}: {Message}", device.Id, found.StatusCode, found.Message);
            return current;
        }
        var firmware = new FirmwarePathInfo(found.Value.Version, found.Value.FilePath, found.Value.Source);
        if (current?.ToString() == firmware.Version.ToString())
            return current;

        _logger.LogInformation("Updating {DeviceId} from {FromVersion} to {ToVersion} ({Source} file {FilePath}).", device.Id, current, firmware.Version, firmware.Source, firmware.FilePath);
        var result = await device.UpdateFirmware(firmware.FilePath, ct);
        if (!result.IsSuccess)
        {
            _logger.LogWarning("Firmware update failed on {DeviceId}. {StatusCode}: {Message}", device.Id, result.StatusCode, result.Message);
            _telemetryHandler.Handle(new FirmwareChangeFailed(device.ConnectionType, device.Model, device.Serial, current, firmware.Version, result.Message));
            return current;
        }
        _telemetryHandler.Handle(new FirmwareChanged(device.ConnectionType, device.Model, device.Serial, current, firmware.Version));
        return firmware.Version;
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
