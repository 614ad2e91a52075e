using System;
using System.Diagnostics;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.Extensibility;
using Obrotec.Device.Model;
using Obrotec.Sdk;
using Obrotec.Sdk.Devices;
using Obrotec.Sdk.Models;
using RalroTia.Cameras;
using RalroTia.Services;
using RalroTia.SwdCamera;
using RalroTia.Telemetry;
using RalroTia.VideoStreaming;
using RtspClientSharp;
using Xunit;

namespace RalroTia.Tests
{
    /// <summary>
    /// ServiceManager as the host wires it, with the SDK stand-in's cameras and a WMI discovery
    /// that the test plugs adapters into.
    /// </summary>
    public class ServiceManagerTests
    {
        private static readonly FirmwareVersion Firmware = new() { MainDevice = SemanticVersion.Parse("1.2.3"), Name = "fw" };

        [Fact]
        public async Task CamerasAndAdapterDriveMonitorsCameraManagerAndAssociation()
        {
            TestFolders.NewServiceFolder();
            var ipMonitor = new IpDeviceMonitor(new IpDeviceMonitorOptions());
            var usbMonitor = new UsbDeviceMonitor();
            IDeviceMonitor[] monitors = { ipMonitor, usbMonitor };
            var sdk = new Sdk(monitors);
            var wmi = new FakeWmiUsbDiscovery();
            var manager = NewManager(sdk, monitors, wmi, out var cameras);

            using var cts = new CancellationTokenSource();
            await manager.StartAsync(cts.Token);
            try
            {
                // IP discovery waits for a USB-to-PoE network.
                await WaitFor(() => ipMonitor.IsSuspended);
                var ipCamera = new Obrotec.Sdk.Devices.IpCameraDevice("IPCAM1", IPAddress.Loopback, Firmware);
                Assert.False(sdk.Connect(ipCamera));

                var adapter = new FakeAdapter("POE 1");
                wmi.Plug(adapter);
                await WaitFor(() => !ipMonitor.IsSuspended);

                // The camera found within the association timeout is stored against the adapter.
                Assert.True(sdk.Connect(ipCamera));
                Assert.Equal(DeviceModel.IpCamera, Config.GetLastCameraModel("POE1"));
                Assert.Equal("IPCAM1", Config.GetLastCameraSerial("POE1"));

                // A USB camera with speaker-level support follows the camera's stream status.
                var usbCamera = new UsbAdapterDevice("USBCAM1", Firmware);
                Assert.True(sdk.Connect(usbCamera));
                Assert.Equal(CameraStreamState.Unknown, cameras.GetStreamState(usbCamera.Id));
                await Task.Delay(500);
                usbCamera.SetStreamStatus(false, true);
                await WaitFor(() => cameras.GetStreamState(usbCamera.Id) == CameraStreamState.Started);
                usbCamera.SetStreamStatus(false, false);
                await WaitFor(() => cameras.GetStreamState(usbCamera.Id) == CameraStreamState.Stopped);

                sdk.Disconnect(usbCamera.Id);
                Assert.Equal(CameraStreamState.Unknown, cameras.GetStreamState(usbCamera.Id));

                // With every camera and adapter gone, discovery is suspended again.
                sdk.Disconnect(ipCamera.Id);
                wmi.Unplug(adapter);
                await WaitFor(() => ipMonitor.IsSuspended && usbMonitor.IsSuspended);
            }
            finally
            {
                cts.Cancel();
                await manager.StopAsync(CancellationToken.None);
            }
        }

        [Fact]
        public async Task StopEndsConnectivityMonitoring()
        {
            TestFolders.NewServiceFolder();
            var ipMonitor = new IpDeviceMonitor(new IpDeviceMonitorOptions());
            IDeviceMonitor[] monitors = { ipMonitor };
            var sdk = new Sdk(monitors);
            var wmi = new FakeWmiUsbDiscovery();
            var manager = NewManager(sdk, monitors, wmi, out _);

            await manager.StartAsync(CancellationToken.None);
            await WaitFor(() => ipMonitor.IsSuspended);
            await manager.StopAsync(CancellationToken.None);

            // Once stopped, an adapter plugged in no longer resumes IP discovery.
            wmi.Plug(new FakeAdapter("POE 2"));
            await Task.Delay(TimeSpan.FromSeconds(4));
            Assert.True(ipMonitor.IsSuspended);
        }

        /// <summary>The service's manager over the given SDK, monitors and WMI, with the rest made as the tests need it.</summary>
        private static ServiceManager NewManager(Sdk sdk, IDeviceMonitor[] monitors, FakeWmiUsbDiscovery wmi, out CameraManager cameras)
        {
            var telemetry = new RecordingTelemetryHandler();
            var frames = new JpegVideoFrameLoader();
            var driver = new SwdCameraDriver();
            cameras = new CameraManager(telemetry, new RtspClientFactory(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1), RtpTransportProtocol.TCP, Models.VideoCodec.MJPEG), frames, driver);
            return new ServiceManager(null, new TelemetryClient(new TelemetryConfiguration()), sdk, monitors,
                new UsbConnectivityMonitor(sdk, wmi), frames, cameras, new AppTelemetryManager(sdk, telemetry), new SoftwareUpdater(sdk, telemetry), driver);
        }

        private static async Task WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(10), "Condition not met in time.");
                await Task.Delay(50);
            }
        }
    }
}
