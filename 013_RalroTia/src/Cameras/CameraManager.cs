/*
 * Keeps two registries of cameras keyed by device id, one for soft cameras backed by IP devices
 * and one for USB cameras, and creates, updates and disposes camera objects as devices come and
 * go. Each add and remove for an id runs under a lock object taken from a shared per-id lock
 * table, so creating and disposing the same id never overlap. A soft camera reads framing, pan,
 * tilt and zoom from the device, creates a software camera device from those values, attaches
 * video and audio streamers and opens. It can later raise RemovalRequest, which leads back into
 * the same locked removal path. Stream-state lookups check soft cameras before USB cameras.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using RalroTia.AudioStreaming;
using RalroTia.Extensions;
using RalroTia.Models;
using RalroTia.Telemetry;
using RalroTia.VideoStreaming;
using Obrotec.Device.Model;
using Obrotec.Logging;
using Obrotec.Sdk;
using Microsoft.Extensions.Logging;

namespace RalroTia.Cameras
{
  public sealed class CameraManager : ICameraManager, IDisposable
  {
    /// <summary>
    /// Lock objects per camera id, shared by the soft and USB paths, so a soft and a USB camera
    /// with the same id also serialize against each other. Entries are never removed, so an id
    /// keeps its lock object for the manager's lifetime.
    /// </summary>
    private readonly ConcurrentDictionary<string, object> _cameraIdLocks = new();
    /// <summary>
    /// Soft cameras by device id; written only under that id's lock, except in Dispose.
    /// </summary>
    private readonly ConcurrentDictionary<string, SoftCamera> _softCameras = new();
    private readonly ConcurrentDictionary<string, UsbCamera> _usbCameras = new();
    private readonly IEventTelemetryHandler _telemetryHandler;
    private readonly IRtspClientFactory _rtspClientFactory;
    private readonly IJpegVideoFrameLoader _jpegVideoFrameLoader;
    private readonly SwdCamera.ISwdCameraDriver _swdCameraDriver;
    private readonly ILogger _logger;

    public CameraManager(
      IEventTelemetryHandler telemetryHandler,
      IRtspClientFactory rtspClientFactory,
      IJpegVideoFrameLoader jpegVideoFrameLoader,
      SwdCamera.ISwdCameraDriver swdCameraDriver,
      ILogger<CameraManager> logger = null)
    {
      _telemetryHandler = telemetryHandler;
      _rtspClientFactory = rtspClientFactory;
      _jpegVideoFrameLoader = jpegVideoFrameLoader;
      _swdCameraDriver = swdCameraDriver;
      // Falls back to a factory-made logger when none is injected.
      _logger = logger ?? LogFactory.CreateLogger<CameraManager>();
    }

    public void AddSoftCamera(IIpCameraDevice ipCamera, CancellationToken ownerCt)
    {
      _logger.LogDebug("Adding SoftCamera({DeviceId})...", ipCamera.Id);
      // GetOrAdd returns the stored instance to every caller. The freshly allocated object is
      // discarded whenever an entry already exists.
      lock (_cameraIdLocks.GetOrAdd(ipCamera.Id, new object()))
      {
        try
        {
          // A new id runs CreateSoftCamera. A known id keeps its existing camera object and only
          // swaps its input device. The surrounding lock stops two concurrent adds for one id from
          // both creating and opening a camera.
          _softCameras.AddOrUpdate(
            ipCamera.Id,
            (key) => CreateSoftCamera(ipCamera, ownerCt),
            (key, existingCamera) => UpdateSoftCamera(ipCamera, existingCamera)
          );
        }
        catch (Exception ex)
        {
          // Failures from device reads, driver creation or Open are logged and swallowed. A failed
          // create leaves no entry for the id.
          _logger.LogError(ex, "Add SoftCamera({DeviceId}) failed.", ipCamera.Id);
        }
      }
    }

    private SoftCamera CreateSoftCamera(IIpCameraDevice ipCamera, CancellationToken ownerCt)
    {
      var softCameraLogger = LogFactory.CreateLogger<SoftCamera>();

      // Each read returns a result with IsSuccess and Value. A failed read does not abort
      // creation; the values fall back below.
      var supportedFeatures = ipCamera.Device.GetSupportedFeaturesSync(softCameraLogger, ownerCt);
      var framingMode = ipCamera.Device.GetFramingModeSync(softCameraLogger, ownerCt);
      var pan = ipCamera.Device.GetPanSync(softCameraLogger, ownerCt);
      var tilt = ipCamera.Device.GetTiltSync(softCameraLogger, ownerCt);
      var zoom = ipCamera.Device.GetZoomSync(softCameraLogger, ownerCt);

      // Failed pan, tilt or zoom reads use the Default model values. The framing flag is true only
      // when the read succeeds and is nonzero, so a failed read or a value of 0 gives false.
      var swdCameraDevice = _swdCameraDriver.CreateSwdCamera(
        ipCamera.Device.SoftDeviceEnumerator(),
        ipCamera.Device.SoftDeviceInstanceId(),
        ipCamera.Device.SoftDeviceHardwareId(),
        ipCamera.Device.SoftDeviceName(),
        framingMode.IsSuccess && framingMode.Value != 0,
        pan.IsSuccess ? pan.Value.ToSwdPan(supportedFeatures) : SwdCamera.Models.SwdPan.Default,
        tilt.IsSuccess ? tilt.Value.ToSwdTilt(supportedFeatures) : SwdCamera.Models.SwdTilt.Default,
        zoom.IsSuccess ? zoom.Value.ToSwdZoom(supportedFeatures) : SwdCamera.Models.SwdZoom.Default);

      var videoStreamer = new IpCameraVideoStreamer(
        _rtspClientFactory,
        _jpegVideoFrameLoader,
        ipCamera.Id,
        ipCamera.IpAddress,
        ownerCt);

      var audioStreamer = new AudioStreamer(ipCamera.Id, ownerCt);
      var softCamera = new SoftCamera(_telemetryHandler, ipCamera.Device, swdCameraDevice, videoStreamer, audioStreamer, ownerCt);
      // Subscribed before Open, so a removal request raised while opening still reaches the
      // manager.
      softCamera.RemovalRequest += SoftCamera_RemovalRequest;
      softCamera.Open();

      // VideoOutput.Path is read after Open.
      _logger.LogInformation("SoftCamera({DeviceId}) added using device path '{DevicePath}'.", softCamera.Id, softCamera.VideoOutput.Path);

      return softCamera;
    }

    private SoftCamera UpdateSoftCamera(IIpCameraDevice newCamera, SoftCamera existingCamera)
    {
      _logger.LogDebug("SoftCamera({DeviceId}) already exists.", newCamera.Id);

      // The same SoftCamera keeps running and is handed the new device and IP address. Nothing is
      // reopened here.
      existingCamera.ReplaceInputDevice(newCamera.Device, newCamera.IpAddress);

      return existingCamera;
    }

    private void SoftCamera_RemovalRequest(object sender, RemovalSource removalSource)
    {
      // Only SoftCamera senders are acted on; any other sender is logged and ignored.
      if (sender is not SoftCamera camera)
      {
        _logger.LogWarning("Received SoftCamera removal request from unknown sender.");
        return;
      }

      _logger.LogDebug("Received SoftCamera({DeviceId}) removal request from {RemovalSource}.", camera.Id, removalSource);

      RemoveSoftCamera(camera.Id);
    }

    public void RemoveSoftCamera(IIpCameraDevice ipCamera)
    {
      RemoveSoftCamera(ipCamera.Id);
    }

    private void RemoveSoftCamera(string cameraId)
    {
      // Uses the same per-id lock as AddSoftCamera. An unknown id only logs and creates a lock
      // entry.
      lock (_cameraIdLocks.GetOrAdd(cameraId, new object()))
      {
        _logger.LogDebug("Removing SoftCamera({DeviceId})...", cameraId);

        if (_softCameras.TryRemove(cameraId, out var camera))
        {
          try
          {
            // The entry is already out of the dictionary, so a camera whose Dispose throws is not
            // tried again; the error is only logged.
            camera.Dispose();
            _logger.LogInformation("SoftCamera({DeviceId}) removed.", cameraId);
          }
          catch (Exception ex)
          {
            _logger.LogError(ex, "Failed to dispose SoftCamera({DeviceId}).", cameraId);
          }
        }
      }
    }

    /// <summary>
    /// This extension is a hack. Some cameras take many seconds to boot. Usually around 5s
    /// but in some instances it can take more than 10. We have a client that has an embedded
    /// monitor and need to show a video stream as fast as possible after USB to PoE connect.
    /// Hence we add a dummy camera as early as possible.
    /// </summary>
    public void InitSoftCameraEarlyBringUp(AssociatedCameraInfo cameraInfo, CancellationToken ownerCt)
    {
      // Runs only while no soft camera is registered and the config flag is on.
      if (_softCameras.IsEmpty && Config.AddDummyCameraOnUsbToPoeConnect)
      {
        var manufacturer = Manufacturer.Obrotec;
        // Model "X1" and serial " ab12 " give "OBROTEC_X1_AB12".
        var id = $"{manufacturer}_{cameraInfo.Model}_{cameraInfo.Serial.Trim()}".ToUpperInvariant();

        var dummyDevice = IpDummyCamera.Create(id, cameraInfo.Model, cameraInfo.Serial);
        _logger.LogInformation("Adding dummy SoftCamera({DeviceId}) for early bring-up.", id);
        // Goes through the normal add path. A later device with this same id therefore hits
        // UpdateSoftCamera and replaces the dummy's input device instead of creating a second
        // camera.
        AddSoftCamera(dummyDevice, ownerCt);
      }
    }

    public void AddUsbCamera(IDevice device, CancellationToken ownerCt)
    {
      _logger.LogDebug("Adding UsbCamera({DeviceId})...", device.Id);
      lock (_cameraIdLocks.GetOrAdd(device.Id, new object()))
      {
        try
        {
          // Unlike the soft path, an existing USB camera is not reused: it is disposed and a fresh
          // one is created and opened.
          _usbCameras.AddOrUpdate(
            device.Id,
            (key) => CreateUsbCamera(device, ownerCt),
            (key, existingCamera) => UpdateUsbCamera(device, existingCamera, ownerCt)
          );
        }
        catch (Exception ex)
        {
          _logger.LogError(ex, "Add UsbCamera({DeviceId}) failed.", device.Id);
        }
      }

      _logger.LogInformation("UsbCamera({DeviceId}) added.", device.Id);
    }

    private UsbCamera CreateUsbCamera(IDevice device, CancellationToken ownerCt)
    {
      var audioStreamer = new AudioStreamer(device.Id, ownerCt);
      var camera = new UsbCamera(_telemetryHandler, device, audioStreamer, ownerCt);
      camera.Open();

      return camera;
    }

    private UsbCamera UpdateUsbCamera(IDevice device, UsbCamera existingCamera, CancellationToken ownerCt)
    {
      _logger.LogWarning("UsbCamera({DeviceId}) already exists.", device.Id);
      // The old camera is disposed before the new one is built, so the two are never open
      // together.
      existingCamera.Dispose();
      _logger.LogInformation("UsbCamera({DeviceId}) removed.", device.Id);

      return CreateUsbCamera(device, ownerCt);
    }

    public void RemoveUsbCamera(IDevice device)
    {
      lock (_cameraIdLocks.GetOrAdd(device.Id, new object()))
      {
        _logger.LogDebug("Removing UsbCamera({DeviceId})...", device.Id);

        // Mirrors soft camera removal: remove first, then dispose; dispose errors are logged.
        if (_usbCameras.TryRemove(device.Id, out var camera))
        {
          try
          {
            camera.Dispose();
            _logger.LogInformation("UsbCamera({DeviceId}) removed.", device.Id);
          }
          catch (Exception ex)
          {
            _logger.LogError(ex, "Failed to dispose UsbCamera({DeviceId}).", device.Id);
          }
        }
      }
    }

    public CameraStreamState GetStreamState(string deviceId)
    {
      if (_softCameras.TryGetValue(deviceId, out var softCamera))
      {
        // Soft cameras only report a bool, so they map to Started or Stopped. USB cameras report
        // their own state, and an id in neither registry gives Unknown.
        return softCamera.IsStreaming switch
        {
          false => CameraStreamState.Stopped,
          true => CameraStreamState.Started
        };
      }
      else if (_usbCameras.TryGetValue(deviceId, out var usbCamera))
      {
        return usbCamera.StreamState;
      }

      return CameraStreamState.Unknown;
    }

    public void Dispose()
    {
      var softCameraIds = _softCameras.Keys;
      // Iterates a snapshot of the soft camera ids. TryRemove skips any id removed meanwhile, and
      // the per-id locks are not taken.
      foreach (var softCameraId in softCameraIds)
      {
        if (_softCameras.TryRemove(softCameraId, out var softCamera))
        {
          softCamera.Dispose();
        }
      }
    }
  }
}
