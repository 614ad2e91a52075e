using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging.Abstractions;
using Obrotec.Sdk;
using Obrotec.Sdk.Devices;
using Obrotec.Sdk.Models;
using RalroTia.Models;
using RalroTia.Models.Notification;
using RalroTia.Services;
using Xunit;
using IpCameraDevice = Obrotec.Sdk.Devices.IpCameraDevice;

namespace RalroTia.Tests
{
    public class SoftwareUpdaterTests
    {
        [Fact]
        public async Task FeatureTogglesAreAppliedInAscendingOrderSoTheLaterWins()
        {
            TestFolders.NewServiceFolder();
            Config.FeatureToggles = CameraFeatureToggle.DirectorOn | CameraFeatureToggle.GeniusFramingOff;
            var camera = new UsbAdapterDevice("USBCAM3", new FirmwareVersion { MainDevice = SemanticVersion.Parse("1.0.0") }) { Framing = FramingMode.Speaker };

            var results = await SoftwareUpdater.ApplyDeviceFeatureToggles(NullLogger.Instance, camera, CancellationToken.None);

            Assert.Equal(new[] { CameraFeatureToggle.GeniusFramingOff, CameraFeatureToggle.DirectorOn }, results.Select(r => r.Feature));
            Assert.Equal(FramingMode.DirectorMode, camera.Framing);
        }

        [Fact]
        public void NextUpdateFollowsTheScheduleAndIsMaxValueWhenDisabled()
        {
            TestFolders.NewServiceFolder();
            var updater = new SoftwareUpdater(null, null, NullLogger<SoftwareUpdater>.Instance);
            Config.SoftwareUpdateRandomStartSeconds = 0;
            Config.SoftwareUpdateHourOfDay = 2;
            Config.SoftwareUpdateDaysOfWeek = new[] { DateTime.Now.DayOfWeek }.ToHashSet();

            // Today's 02:00 if still ahead, else a week later.
            var next = updater.GetNextUpdateTime(force: true);
            var today = DateTime.Now.Date.AddHours(2);
            Assert.Equal(today > DateTime.Now ? today : today.AddDays(7), next);

            Config.SoftwareUpdateHourOfDay = -1;
            Assert.Equal(DateTime.MaxValue, updater.GetNextUpdateTime(force: true));
        }

        [Fact]
        public async Task AtTheScheduledTimeCamerasGetTheChannelsFirmwareAndABadFileIsReported()
        {
            var dir = TestFolders.NewServiceFolder();
            Config.SoftwareUpdateOnStartup = true;
            Config.SoftwareUpdateChannel = SoftwareUpdateChannel.Beta;
            var beta = Directory.CreateDirectory(Path.Combine(dir, "Firmware", "Beta")).FullName;
            File.WriteAllText(Path.Combine(beta, "IpCamera_2.1.0.fw"), "IpCamera 2.1.0\n");
            File.WriteAllText(Path.Combine(beta, "UsbCamera_2.1.0.fw"), "corrupt");
            var sdk = new Sdk(new IDeviceMonitor[] { new IpDeviceMonitor(new IpDeviceMonitorOptions()), new UsbDeviceMonitor() });
            var old = new FirmwareVersion { MainDevice = SemanticVersion.Parse("1.0.0") };
            var ipCamera = new IpCameraDevice("IPCAM9", IPAddress.Loopback, old);
            var usbCamera = new UsbAdapterDevice("USBCAM9", old);
            sdk.Connect(ipCamera);
            sdk.Connect(usbCamera);
            // Already on the channel's version: left alone.
            sdk.Connect(new IpCameraDevice("IPCAM10", IPAddress.Loopback, new FirmwareVersion { MainDevice = SemanticVersion.Parse("2.1.0") }));
            var telemetry = new RecordingTelemetryHandler();

            using var cts = new CancellationTokenSource();
            _ = new SoftwareUpdater(sdk, telemetry).StartAsync(cts.Token);
            // The first check of the schedule comes a minute after start.
            for (var i = 0; i < 90 && telemetry.Notifications.Count < 2; i++)
                await Task.Delay(1000);
            cts.Cancel();

            var changed = Assert.Single(telemetry.Notifications.OfType<FirmwareChanged>());
            Assert.Equal(("IPCAM9", "1.0.0", "2.1.0"), (changed.Serial, changed.FromFirmwareVersion.ToString(), changed.ToFirmwareVersion.ToString()));
            Assert.Equal("2.1.0", ipCamera.Firmware.ToString());
            var failed = Assert.Single(telemetry.Notifications.OfType<FirmwareChangeFailed>());
            Assert.Equal(("USBCAM9", "2.1.0"), (failed.Serial, failed.ToFirmwareVersion.ToString()));
            Assert.Equal("1.0.0", usbCamera.Firmware.ToString());
        }
    }
}
