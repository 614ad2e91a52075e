/*
 * Turns device and app notifications into Application Insights custom events. Each Handle overload
 * flattens one notification into a string-keyed property map. Publish then names the event after
 * the notification type and sends it through the shared TelemetryClient. The app-status event also
 * carries room and flighting details read through AppInformation.
 */
using System;
using System.Linq;
using System.Text.Json;
using System.Collections.Generic;

using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.Extensions.Logging;

using Obrotec.Sdk.Models;
using RalroTia.Models.Notification;
using Obrotec.Device.Model;

namespace RalroTia.Telemetry;

public class EventTelemetryHandler : IEventTelemetryHandler
{
    readonly TelemetryClient _telemetry;
    readonly ILogger<EventTelemetryHandler> _logger;

    public EventTelemetryHandler(TelemetryClient telemetry, ILogger<EventTelemetryHandler> logger)
    {
        _telemetry = telemetry;
        _logger = logger;
    }

    /// <summary>
    /// Every device event carries the same ConnectionType, Model and SerialNumber keys so events
    /// can be grouped per camera; each failure variant adds a Reason key to its success
    /// counterpart's set.
    /// </summary>
    public void Handle(FirmwareChanged notification)
    {
        Publish(notification.GetType(), new Dictionary<string, string>
        {
            ["ConnectionType"] = notification.ConnectionType.ToString(),
            ["Model"] = notification.Model.ToString(),
            ["SerialNumber"] = notification.Serial,
            ["FromFirmwareVersion"] = VersionToString(notification.FromFirmwareVersion),
            ["ToFirmwareVersion"] = VersionToString(notification.ToFirmwareVersion),
        });
    }

    public void Handle(FirmwareChangeFailed notification)
    {
        Publish(notification.GetType(), new Dictionary<string, string>
        {
            ["ConnectionType"] = notification.ConnectionType.ToString(),
            ["Model"] = notification.Model.ToString(),
            ["SerialNumber"] = notification.Serial,
            ["FromFirmwareVersion"] = VersionToString(notification.FromFirmwareVersion),
            ["ToFirmwareVersion"] = VersionToString(notification.ToFirmwareVersion),
            ["Reason"] = notification.Reason,
        });
    }

    public void Handle(FeatureApplied notification)
    {
        Publish(notification.GetType(), new Dictionary<string, string>
        {
            ["ConnectionType"] = notification.ConnectionType.ToString(),
            ["Model"] = notification.Model.ToString(),
            ["SerialNumber"] = notification.Serial,
            ["FirmwareVersion"] = VersionToString(notification.FirmwareVersion),
            ["Feature"] = notification.Feature,
        });
    }

    public void Handle(FeatureApplyFailed notification)
    {
        Publish(notification.GetType(), new Dictionary<string, string>
        {
            ["ConnectionType"] = notification.ConnectionType.ToString(),
            ["Model"] = notification.Model.ToString(),
            ["SerialNumber"] = notification.Serial,
            ["FirmwareVersion"] = VersionToString(notification.FirmwareVersion),
            ["Feature"] = notification.Feature,
            ["Reason"] = notification.Reason,
        });
    }

    public void Handle(FramingChanged notification)
    {
        Publish(notification.GetType(), new Dictionary<string, string>
        {
            ["ConnectionType"] = notification.ConnectionType.ToString(),
            ["Model"] = notification.Model.ToString(),
            ["SerialNumber"] = notification.Serial,
            ["FirmwareVersion"] = VersionToString(notification.FirmwareVersion),
            ["FromFraming"] = notification.FromFraming.ToString(),
            ["ToFraming"] = notification.ToFraming.ToString(),
        });
    }

    /// <summary>
    /// Devices goes in as one JSON string because event properties hold only strings; the
    /// AppInformation lookups run on every call, so room changes show up in the next status event.
    /// </summary>
    public void Handle(AppStatus notification)
    {
        var properties = new Dictionary<string, string>
        {
            ["Devices"] = GetDevicesJson(notification),
        };

        var targetRing = AppInformation.GetDriverFlightingTargetRing(_logger);
        // This key is always sent, as an empty string when the ring cannot be read; the vendor
        // keys below appear only when a firmware version was found, while RoomSoftwareMode is
        // always present.
        properties["DriverFlightingTargetRing"] = targetRing ?? "";

        var firmwareVersion = AppInformation.GetCrestronUcEngineVersion(_logger);
        if (firmwareVersion != null)
        {
            properties["RoomVendorSoftwareType"] = "Crestron UC-Engine";
            properties["RoomVendorSoftwareVersion"] = firmwareVersion;
        }

        var roomMode = AppInformation.GetCrestronUcEngineRoomMode(_logger);
        properties["RoomSoftwareMode"] = roomMode.ToString();

        Publish(notification.GetType(), properties);
    }

    private static string GetDevicesJson(AppStatus notification)
    {
        // Each device becomes an anonymous object of plain strings; an unreadable framing mode
        // becomes an empty FramingMode, and an empty device list serializes to [].
        var devices = notification.Devices.Select(d => new
        {
                ConnectionType = d.ConnectionType.ToString(),
                Model = d.Model.ToString(),
                d.Serial,
                FirmwareVersion = VersionToString(d.FirmwareVersion),
                FramingMode = d.FramingMode?.ToString() ?? "",
        });

        return JsonSerializer.Serialize(devices);
    }

    void Publish(Type telemetryType, IDictionary<string, string> properties)
    {
        // With basic telemetry off in Config, nothing is built, sent or logged.
        if (!Config.TelemetryBasicEnabled)
        {
            // Telemetry not enabled
            return;
        }

        // The event name is the notification type name with a fixed prefix, so FirmwareChanged is
        // sent as WinDriver.FirmwareChanged.
        var telemetry = new EventTelemetry($"WinDriver.{telemetryType.Name}");
        foreach (var property in properties)
        {
            telemetry.Properties.Add(property.Key, property.Value);
        }

        try
        {
            _telemetry.TrackEvent(telemetry);
            _logger.LogInformation("{TelemetryEventName} telemetry sent.", telemetry.Name);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error sending '{TelemetryEventName}' telemetry: {ErrorMessage}", telemetry.Name, ex.Message);
        }
    }

    private static string VersionToString(FirmwareVersion version)
    {
        // Uses the sub-device version when one is set and the main-device version otherwise,
        // passed through WithoutPrereleaseOrMetadata; a null version gives an empty string.
        return version != null ? (version.SubDevice ?? version.MainDevice).WithoutPrereleaseOrMetadata().ToString() : "";
    }
}
