using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging.Abstractions;
using Obrotec.Sdk.Devices;
using Obrotec.Sdk.Models;
using RalroTia.Models;
using RalroTia.Services;
using Xunit;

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
    }
}
