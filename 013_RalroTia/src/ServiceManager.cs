/*
 * Background worker that routes device SDK events to the camera manager and runs background work
 * only while devices are connected. ExecuteAsync starts loading JPEG frames, tries to install the
 * driver, subscribes to SDK connect and disconnect events, and starts SDK monitoring without
 * awaiting it. It then starts telemetry and the updater and suspends both at once. Finally it
 * starts the USB connectivity monitor, whose events resume or suspend telemetry, the updater, the
 * USB monitor and the IP monitor. SDK events from other manufacturers are ignored; the rest add or
 * remove USB and soft (IP) cameras. ExecuteAsync finishes only when frame loading finishes.
 */
using RalroTia.Cameras;
using RalroTia.Extensions;
using RalroTia.Logging;
using RalroTia.Models;
using RalroTia.Services;
using RalroTia.SwdCamera;
using RalroTia.Telemetry;
using RalroTia.VideoStreaming;
using Obrotec.Device.Discovery.Usb.Wmi.Models;
using Obrotec.Resources;
using Obrotec.Sdk;
using Obrotec.Sdk.Models;
using Microsoft.ApplicationInsights;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace RalroTia
{
    public class ServiceManager : BackgroundService
    {
        private readonly ILogger _logger;
        private readonly TelemetryClient _telemetryClient;
        private readonly ISdk _sdk;
        private readonly IIpDeviceMonitor _ipDeviceMonitor;
        private readonly IUsbDeviceMonitor _usbDeviceMonitor;
        private readonly IUsbConnectivityMonitor _usbConnectivityMonitor;
        private readonly IJpegVideoFrameLoader _jpegVideoFrameLoader;
        private readonly ICameraManager _cameraManager;
        private readonly IAppTelemetryManager _appTelemetryManager;
        private readonly ISoftwareUpdater _softwareUpdater;
        private readonly ISwdCameraDriver _swdCameraDriver;
        /// <summary>
        /// Assigned at the start of ExecuteAsync, before any event handler is subscribed, so
        /// handlers always pass on the host's stopping token instead of the default one.
        /// </summary>
        private CancellationToken _stoppingToken;
        public ServiceManager(
            IHostEnvironment environment,
            TelemetryClient telemetryClient,
            ISdk sdk,
            IEnumerable<IDeviceMonitor> deviceMonitors,
            IUsbConnectivityMonitor usbConnectivityMonitor,
            IJpegVideoFrameLoader jpegVideoFrameLoader,
            ICameraManager softDeviceManager,
            IAppTelemetryManager appTelemetryManager,
            ISoftwareUpdater softwareUpdater,
            ISwdCameraDriver softCameraDriver
            )
        {
            _logger = Obrotec.Logging.LogFactory.CreateLogger<ServiceManager>();
            // The startup folder is logged only when a host environment was injected.
            if (environment != null)
            {
                _logger.LogDebug("Startup folder: {StartFolder}", Environment.CurrentDirectory);
            }
            _telemetryClient = telemetryClient;
            _sdk = sdk;
            // First() throws InvalidOperationException if the SDK registered no IIpDeviceMonitor.
            // The USB monitor may be null, because ServiceMain registers it only when enabled.
            _ipDeviceMonitor = deviceMonitors.OfType<IIpDeviceMonitor>().First();
            _usbDeviceMonitor = deviceMonitors.OfType<IUsbDeviceMonitor>().FirstOrDefault();
            _usbConnectivityMonitor = usbConnectivityMonitor;
            _jpegVideoFrameLoader = jpegVideoFrameLoader;
            _cameraManager = softDeviceManager;
            _appTelemetryManager = appTelemetryManager;
            _softwareUpdater = softwareUpdater;
            _swdCameraDriver = softCameraDriver;
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            AsyncId.Set("ServiceManager");

            _stoppingToken = stoppingToken;

            var cameraFramesFolderPath = ProgramFilePaths.GetCameraFramesFolder();
            // Loading starts here but is awaited last, so it runs alongside the rest of startup.
            var jpegVideoFrameLoading = _jpegVideoFrameLoader.Load(cameraFramesFolderPath, "main_*.jpg");

            // An install failure is logged and startup continues, so devices that don't need this
            // driver still work.
            try
            {
                _swdCameraDriver.Install();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "{SwdDriverName} failed. {ErrorType}: {ErrorMessage}", _swdCameraDriver.GetType().Name, ex.GetType().Name, ex.Message);
            }

            // Handlers are attached before dm starts monitoring, so no connection raised by the
            // first scan is missed.
            _sdk.DeviceConnected += Sdk_DeviceConnected;
            _sdk.DeviceDisconnected += Sdk_DeviceDisconnected;

            // The monitoring task is discarded without being awaited; its exceptions can surface
            // only as unobserved task exceptions, which ServiceMain's handler logs.
            _ = dm(stoppingToken);

            // Both are started without awaiting and then suspended just below, so they stay idle
            // until the first Obrotec device connects.
            _appTelemetryManager.StartAsync(stoppingToken);
            _softwareUpdater.StartAsync(stoppingToken);

            if (Config.DiscoverOnUsbToPoeNetworkOnly)
            {
                // Suspend ip device monitor until network connectivity is detected.
                _ipDeviceMonitor.Suspend();
            }
            // Suspend telemetry manager until Obrotec device connect is detected.
            _appTelemetryManager.Suspend();
            _softwareUpdater.Suspend();

            // Handlers are attached before StartAsync, so connectivity events raised during the
            // first check are received.
            _usbConnectivityMonitor.ObrotecAnyConnected += Connectivity_ObrotecAnyConnected;
            _usbConnectivityMonitor.ObrotecAllDisconnected += Connectivity_ObrotecAllDisconnected;
            _usbConnectivityMonitor.ObrotecNetworkConnected += Connectivity_ObrotecNetworkConnected;
            _usbConnectivityMonitor.ObrotecNetworkDisconnected += Connectivity_ObrotecNetworkDisconnected;
            _usbConnectivityMonitor.ObrotecUsbToPoeConnected += Connectivity_ObrotecUsbToPoeConnected;
            _usbConnectivityMonitor.StartAsync(stoppingToken);

            await jpegVideoFrameLoading;
        }
        public override async Task StopAsync(CancellationToken cancellationToken)
        {
            // Stopping the base service cancels the stopping token and waits for ExecuteAsync.
            // Telemetry is flushed only after that, so items logged during shutdown are sent as
            // well.
            await base.StopAsync(cancellationToken);

            GC.Collect();
            GC.WaitForPendingFinalizers();

            _telemetryClient?.Flush();

            _logger.LogInformation("RalroTia stopped.");
        }

        /// <summary>
        /// Mirrors the all-disconnected handler: the same three components are resumed here and
        /// suspended there.
        /// </summary>
        private void Connectivity_ObrotecAnyConnected(object sender, EventArgs e)
        {
            _appTelemetryManager.Resume();
            _softwareUpdater.Resume();
            _usbDeviceMonitor?.Resume();
        }
        private void Connectivity_ObrotecAllDisconnected(object sender, EventArgs e)
        {
            _appTelemetryManager.Suspend();
            _softwareUpdater.Suspend();
            _usbDeviceMonitor?.Suspend();
        }
        private void Connectivity_ObrotecNetworkConnected(object sender, EventArgs e)
        {
            _logger.LogInformation("Network connected.");
            // The IP monitor is always resumed here, but the disconnect handler suspends it only
            // when DiscoverOnUsbToPoeNetworkOnly is set; without that flag, this pair never
            // suspends it.
            _ipDeviceMonitor.Resume();
        }
        private void Connectivity_ObrotecNetworkDisconnected(object sender, EventArgs e)
        {
            if (Config.DiscoverOnUsbToPoeNetworkOnly)
            {
                _logger.LogInformation("Network disconnected.");
                _ipDeviceMonitor.Suspend();
            }
        }
        private void Connectivity_ObrotecUsbToPoeConnected(object sender, (IUsbNetworkAdapter UsbNetworkAttachedCamera, AssociatedCameraInfo CameraInformation) device)
        {
            // Early bring-up starts only when the USB network adapter event carries camera
            // information; otherwise the event is ignored.
            if (device.CameraInformation != null)
            {
                _cameraManager.InitSoftCameraEarlyBringUp(device.CameraInformation, _stoppingToken);
            }
        }
        private void Sdk_DeviceConnected(object sender, DeviceConnectionChangeEventArgs args)
        {
            if (args.Device.Manufacturer != Obrotec.Device.Model.Manufacturer.Obrotec)
            {
                return;
            }
            // Runs before camera registration, so the firmware query it makes delays the add calls
            // below.
            LogCameraConnectedInformation(args.Device);
            if (Config.FeatureToggleOnCameraConnect)
            {
                // Feature toggles run on the thread pool and are not awaited, so they don't hold
                // up camera registration; a failure there is not observed here.
                Task.Run(() =>
                {
                    return SoftwareUpdater.ApplyDeviceFeatureToggles(_logger, args.Device, _stoppingToken);
                }, _stoppingToken);
            }
            // The two checks are independent, so a device that passes both is added as a USB
            // camera and also as a soft camera.
            if (args.Device.IsUsbCamera())
            {
                _cameraManager.AddUsbCamera(args.Device, _stoppingToken);
            }
            if (args.Device.IsSupportedIpCamera())
            {
                _cameraManager.AddSoftCamera(args.Device.ToIpCameraDevice(), _stoppingToken);
            }
        }
        private void Sdk_DeviceDisconnected(object sender, DeviceConnectionChangeEventArgs args)
        {
            if (args.Device.Manufacturer != Obrotec.Device.Model.Manufacturer.Obrotec)
            {
                return;
            }
            // Disconnects are only logged; unlike connects, no firmware query is made.
            _logger.LogInformation("Obrotec {DeviceModel} device disconnected (ID={DeviceId}, SN={SerialNumber}).",
                args.Device.Model, args.Device.Id, args.Device.Serial);

            // Uses the same USB and IP checks as the connect handler, so each device is removed
            // from whatever its connect added.
            if (args.Device.IsUsbCamera())
            {
                _cameraManager.RemoveUsbCamera(args.Device);
            }
            if (args.Device.IsSupportedIpCamera())
            {
                _cameraManager.RemoveSoftCamera(args.Device.ToIpCameraDevice());
            }
        }
        private void LogCameraConnectedInformation(IDevice device)
        {
            var fwVersion = device.GetFwVersionSync(_logger, _stoppingToken);
            // A null firmware result is shown as "N/A" instead of failing the log call.
            var firmwareVersion = fwVersion == null ? "N/A" : fwVersion.ToString(FirmwareStringFormat.ApHash1Name1);
            if (device is IIpDevice ipDevice)
            {
                _logger.LogInformation("Obrotec {DeviceModel} device connected (ID={DeviceId}, IP={IpAddress}, Firmware={FirmwareVersion}, SN={SerialNumber}).",
                    ipDevice.Model, ipDevice.Id, ipDevice.IpAddress, firmwareVersion, ipDevice.Serial);
            }
            else if (device is Obrotec.Sdk.Devices.IUsbDevice usbDevice)
            {
                // X4 formats IDs as four uppercase hex digits, for example a vendor ID of 2587
                // appears as 0x0A1B.
                _logger.LogInformation("Obrotec {DeviceModel} device connected (ID={DeviceId}, VID=0x{VID:X4}, PID=0x{PID:X4}, Firmware={FirmwareVersion}, SN={SerialNumber}).",
                    usbDevice.Model, usbDevice.Id, usbDevice.VendorId, usbDevice.ProductId, firmwareVersion, usbDevice.Serial);
            }
            else
            {
                _logger.LogInformation("Obrotec {DeviceModel} device connected (ID={DeviceId}, Firmware={FirmwareVersion}, SN={SerialNumber}).",
                    device.Model, device.Id, firmwareVersion, device.Serial);
            }
        }
        /// <summary>
        /// Tags this flow with its own async id, then awaits SDK monitoring until the stopping
        /// token ends it.
        /// </summary>
        private async Task dm(CancellationToken stoppingToken)
        {
            AsyncId.Set("SdkMonitor");
            await _sdk.StartMonitoring(-1, stoppingToken);
        }
    }
}
