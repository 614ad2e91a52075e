using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Crestron.Component.Models;
using Crestron.Utilities;
using Crestron.Utilities.DeviceDBUpdatesHelpers;
using Crestron.Utilities.Models.EnforcableSettings;
using Newtonsoft.Json.Linq;
using Xunit;


namespace Crestron.Tests
{
    using Device = Crestron.Device.Models.Device;

    /// <summary>
    /// Device document paths of DeviceDBUpdate over an in-memory store. UpdateDevice and
    /// UpdateCloudOwnedSettings need DeviceOperations, whose dictionary processors open their own
    /// Cosmos client, so they are not run here.
    /// </summary>
    public class DeviceUpdateTests
    {
        private readonly ListLog log = new ListLog();
        private readonly MemoryDocDB db = new MemoryDocDB();
        private readonly DictionaryConfig config = new DictionaryConfig
        {
            AppSettings = { ["ApplicationInsightsInstrumentationKey"] = "00000000-0000-0000-0000-000000000000", ["DefaultLogLevel"] = "Error", ["OperationRetryCount"] = "1", ["OperationRetryInterval"] = "0" }
        };

        private List<JObject> Docs(string collection) => db.Get<JObject>(collection).ToList();

        [Fact]
        public async Task CreateDevice_WritesTheDeviceAndItsPendingDocument_AndRefusesADuplicateCid()
        {
            var convert = new ConvertDataModel(config, db);
            var created = await DeviceDBUpdate.CreateDevice(new Device { id = Guid.Empty, cid = "c1", DeviceInfo = new DeviceInfo { Model = "TSW" } }, log, db, convert);

            Assert.NotEqual(Guid.Empty, created.id);
            Assert.Equal("Device", (string)Docs("Devices").Single()["DocumentType"]);
            var pending = Docs("OutstandingUpdates").Single();
            Assert.Equal(created.id.ToString(), (string)pending["id"]);
            Assert.Empty(pending["Action"]["Operations"]);
            await Assert.ThrowsAsync<InvalidOperationException>(() => DeviceDBUpdate.CreateCloudOwnedDevice(new Device { cid = "c1" }, log, db, convert));

            var cloud = await DeviceDBUpdate.CreateCloudOwnedDevice(new Device { cid = "c2", UserDeviceName = "Room 2" }, log, db, convert);
            Assert.Equal(new[] { "c1", "c2" }, Docs("Devices").Select(d => (string)d["cid"]));
            Assert.Equal(cloud.id.ToString(), (string)Docs("OutstandingUpdates").Single(d => (string)d["cid"] == "c2")["id"]);
        }

        [Fact]
        public async Task ReCreatePendingDocument_KeepsItsId_AndBlocksFirmwareUpdatesForListedModels()
        {
            config.AppSettings["FWupdateAllowedDisabledModels"] = "TSW,DMPS";
            var convert = new ConvertDataModel(config, db);
            var id = Guid.NewGuid();
            db.Add("Devices", new Device { id = id, cid = "c1", DeviceInfo = new DeviceInfo { Model = "tsw" } });
            db.Add("OutstandingUpdates", new Device { id = id, cid = "c1", UserDeviceName = "pending", Action = new MergeAction { Operations = new List<DeviceOperation> { new DeviceOperation { TargetObject = "UserDeviceName" } } } });

            Assert.True(await DeviceDBUpdate.ReCreateOutstandingUpdate("c1", config, log, db, convert));
            var pending = Docs("OutstandingUpdates").Single();
            Assert.Equal(id.ToString(), (string)pending["id"]);
            Assert.Null((string)pending["UserDeviceName"]);
            Assert.Equal(DeliveryStateEnum.Delivered, pending["Action"]["DeliveryState"].ToObject<DeliveryStateEnum>());
            Assert.Equal("AutoUpdateMaster", (string)pending["Action"]["Operations"].Single()["TargetObject"]);

            Assert.True(await DeviceDBUpdate.ReCreateDeviceOutstandingUpdate(new Device { cid = "c1", DeviceInfo = new DeviceInfo { Model = "Other" } }, config, log, db, convert));
            pending = Docs("OutstandingUpdates").Single();
            Assert.Equal(id.ToString(), (string)pending["id"]);
            Assert.Empty(pending["Action"]["Operations"]);
        }

        [Fact]
        public async Task ReCreatePendingDocument_ForADeviceWithoutAModel_IsStillWritten()
        {
            config.AppSettings["FWupdateAllowedDisabledModels"] = "TSW";
            var convert = new ConvertDataModel(config, db);
            db.Add("OutstandingUpdates", new Device { id = Guid.NewGuid(), cid = "c1" });

            Assert.True(await DeviceDBUpdate.ReCreateOutstandingUpdate("c1", config, log, db, convert));
            Assert.True(await DeviceDBUpdate.ReCreateDeviceOutstandingUpdate(new Device { cid = "c2" }, config, log, db, convert));

            Assert.Equal(new[] { "c1", "c2" }, Docs("OutstandingUpdates").Select(d => (string)d["cid"]));
            Assert.All(Docs("OutstandingUpdates"), d => Assert.Empty(d["Action"]["Operations"]));
        }

        [Fact]
        public async Task MergeEnforcedSettings_KeepsOnlyEnforcedChildren_WhenAnotherSectionIsMissing()
        {
            var device = new Device { cid = "c1", Bluetooth = new Bluetooth { FriendlyName = "Room", BeaconingMode = "On" } };
            var settings = new[]
            {
                new EnforceableSetting { Path = "AirMedia", Enforced = false },
                new EnforceableSetting { Path = "AirMedia.IsEnabled", Enforced = true },
                new EnforceableSetting { Path = "Bluetooth", Enforced = false },
                new EnforceableSetting { Path = "Bluetooth.FriendlyName", Enforced = true },
            };

            var merged = await EnforcedSettingsMerge.MergeEnforcedSettings("c1", JObject.FromObject(device), settings, null, log);

            Assert.True(JToken.DeepEquals(JObject.Parse("{\"FriendlyName\":\"Room\"}"), merged["Bluetooth"]));
        }
    }
}
