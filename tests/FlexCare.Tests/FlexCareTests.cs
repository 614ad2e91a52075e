using FlexCare.ErrorHandling;
using FlexCare.Helpers;
using FlexCare.SqlHelper;
using FlexCare.VersionInfo;
using MiveLor.Helpers.AutoUpdate;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FlexCare.Tests
{
    public class FlexCareTests : IDisposable
    {
        private const string FlexCareKey = @"SOFTWARE\Crestron\FlexCare";
        private readonly GlobalVars GV = GlobalVars.Instance;

        private const string Rows = @"[
          {""Serial"":""TS1"",""Material_Desc"":""TS-1070-B-S"",""Material"":6511400,""Subscription_ID"":""SUB-SAP1234567-0123456789"",""FlexCarePlan"":""Active"",
           ""Component_Serial"":""UCE1"",""Component_Description"":""UC-ENGINE"",""Component_Material"":6511500},
          {""Serial"":""BRKT1"",""Material_Desc"":""UC-BRKT-100-SKYPE"",""Material"":6511600,""Subscription_ID"":""SUB-SAP1234567-0123456789"",""FlexCarePlan"":""Active"",
           ""Ship_To_Customer"":1000123,""Ship_To_Customer_Name"":""Test Customer"",""Subscription_Start"":""2024-01-01"",""Subscription_End"":""2027-01-01""}
        ]";

        public FlexCareTests()
        {
            Registry.LocalMachine.DeleteSubKeyTree(FlexCareKey, false);
            GV.ErrorLog.Clear();
        }

        public void Dispose()
        {
            Registry.LocalMachine.DeleteSubKeyTree(FlexCareKey, false);
        }

        private static BaseModelInfo Engine()
        {
            return new BaseModelInfo("UCE1", "6511500", "UC-ENGINE") { MacAddress = "00107F000001", DeviceType = DeviceType.UcEngine };
        }

        [Fact]
        public async Task SubscriptionLookup_SendsSignedPostAndReadsRows()
        {
            using (var server = new TestServer())
            {
                GV.BaseUrl = server.BaseUrl;
                server.Replies["api/serialNoAssy"] = Rows;

                var result = await new SqlRestApi().HttpPost(SqlRestSearchType.serialNoAssy, Engine(), new List<string> { "TS1" }, "UCE1");

                Assert.Equal(0, server.Rejected);
                Assert.True(result.Success);
                Assert.False(GV.SqlConnectError);
                Assert.Equal(new[] { "TS1", "BRKT1" }, result.DataSet.Select(a => a.SerialNumber));
                Assert.Equal("Active", result.DataSet[0].SubscriptionActive);
                Assert.Equal("UCE1", result.DataSet[0].ComponentSerial);
                Assert.Equal(1000123d, result.DataSet[1].CustomerNumber);

                Assert.True(server.Requests.TryDequeue(out var request));
                Assert.Equal("api/serialNoAssy", request.Path);
                Assert.Equal("UCE1", (string)JObject.Parse(request.ClientIdentity)["SerialNo"]);
                Assert.Equal("TS1", (string)request.Body["Serial"][0]);
                Assert.Equal("UCE1", (string)request.Body["AssemblyInfo"]["Serial"]);
                Assert.Equal(JTokenType.Null, request.Body["SubscriptionInfo"].Type);
            }
        }

        [Fact]
        public async Task SerialLookup_ApiErrorMessage_ReturnsNullAndLogs()
        {
            using (var server = new TestServer())
            {
                GV.BaseUrl = server.BaseUrl;
                server.Replies["api/serialNo"] = @"{""ErrorMessage"":""Serial not found""}";

                var result = await new SqlRestApi().HttpPost(SqlRestSearchType.serialNo, Engine(), new List<string> { "X9" });

                Assert.Null(result);
                Assert.Contains(GV.ErrorLog.ErrorList, e => e.Exception.Message.Contains("Serial not found"));
            }
        }

        [Fact]
        public void Activate_PostsDevicesWithActiveSubscription()
        {
            using (var server = new TestServer())
            {
                GV.BaseUrl = server.BaseUrl;
                var api = new SqlRestApi();
                var room = JsonConvert.DeserializeObject<List<ZTrackShip>>(Rows)[1];
                var panel = new BaseModelInfo("TS2", "6511400", "TS-1070-B-S") { DeviceType = DeviceType.TouchPanel };
                var brkt = new BaseModelInfo("BRKT1", "6511600", "UC-BRKT-100-SKYPE");

                var body = api.BuildPostActivate(new List<BaseModelInfo> { panel }, brkt, room, true);
                var result = api.HttpPostActivate(SqlRestSearchType.subscriptionActivate, Engine(), body);

                Assert.True(result.Success);
                Assert.True(server.Requests.TryDequeue(out var request));
                Assert.Equal("api/subscriptionActivate", request.Path);
                Assert.Equal("TS2", (string)request.Body["Devices"][0]["ModelSerialNo"]);
                Assert.Equal("TouchPanel", (string)request.Body["Devices"][0]["ModelType"]);
                Assert.Equal("BRKT1", (string)request.Body["AssemblyInfo"]["Serial"]);
                Assert.Equal("Active", (string)request.Body["SubscriptionInfo"]["Status"]);
                Assert.Equal("SUB-SAP1234567-0123456789", (string)request.Body["SubscriptionInfo"]["Id"]);
                Assert.Equal(1000123, (int)request.Body["CustomerInfo"]["Number"]);
            }
        }

        [Fact]
        public void AutoUpdate_NoNewerVersion_RaisesAbort()
        {
            using (var server = new TestServer())
            {
                string app = Path.GetFileNameWithoutExtension(AppDomain.CurrentDomain.FriendlyName).Replace(" ", string.Empty).ToLower();
                server.Replies[app + "/UpdateManifest.json"] = @"{""FileVersion"":""2.1.0.0"",""FileName"":""FlexCare.msi"",""Md5Hash"":""00""}";
                var update = new AutoUpdate();
                AuCompleteEventHandle done = null;
                update.AuDownloadComplete += (s, e) => done = e;

                update.GetManifest(new Version(2, 1, 0, 0), AuCheckMethod.Auto, AppDomain.CurrentDomain, server.BaseUrl);

                Assert.Equal(System.Windows.Forms.DialogResult.Abort, done.DialogResult);
                Assert.False(done.FileDownloadState);
            }
        }

        [Fact]
        public void ConnectivityTest_NeedsTimeStampReply()
        {
            using (var server = new TestServer())
            {
                GV.BaseUrl = server.BaseUrl;
                server.Replies["api/null"] = @"{""TimeStamp"":""2024-01-01T00:00:00"",""ErrorMessage"":""key""}";
                Assert.True(SqlRestApi.HttpValid());

                server.Replies["api/null"] = "{}";
                Assert.False(SqlRestApi.HttpValid());
            }
        }

        [Fact]
        public void SavedDevices_MergeIntoDiscoveredRows()
        {
            FlexCareRegistry.AddDeviceInfo(new FlexCareLocalDevice { Model = "HD-CONV-USB-200", ModelNumber = "6511700", SerialNumber = "HD1", FlexCare = "Inactive", DeviceType = "VideoIngest" });
            FlexCareRegistry.AddDeviceInfo(new FlexCareLocalDevice { Model = "UC-SB1-CAM", ModelNumber = "6511800", SerialNumber = "SB1", FlexCare = "Active", DeviceType = "Audio" });

            LocalDeviceInfo.ClearAllDevices();
            LocalDeviceInfo.GetSavedFlexDevices();

            var engine = Engine();
            var ingest = engine.GetUceChildDeviceInfo(new HdConv { Model = "HD-CONV-USB-200", FPGA = "5", FW = "12" });
            var soundbar = engine.GetUceChildDeviceInfo(new UcSb { Model = "uc-sb1", ModelNum = "", PidVid = "14BE0032" });

            Assert.Equal("HD1", ingest.SerialNumber);
            Assert.Equal("6511700", ingest.ModelNumber);
            Assert.Equal("5.12", ingest.FirmwareVersion);
            Assert.Equal(DeviceType.VideoIngest, ingest.DeviceType);
            Assert.Equal("SB1", soundbar.SerialNumber);

            ingest.SubscriptionActive = "Active";
            LocalDeviceInfo.AddDevice(ingest);

            var saved = GV.FlexCareDiscoveredInfo.DeviceInfo.Single(a => a.SerialNumber == "HD1");
            Assert.Equal("Active", saved.FlexCare);
            Assert.Equal(2, GV.FlexCareDiscoveredInfo.DeviceInfo.Count);
            Assert.Equal("Inactive", GV.FlexCareSavedDevices.Single(a => a.SerialNumber == "HD1").FlexCare);
        }

        [Fact]
        public void LocalDeviceInfo_RoundTripsThroughRegistry()
        {
            var panel = new BaseModelInfo("TS1", "6511400", "TS-1070-B-S") { DeviceType = DeviceType.TouchPanel, IpAddress = "127.0.0.1", SubscriptionActive = "Active" };
            LocalDeviceInfo.ClearAllDevices();
            LocalDeviceInfo.AddDevice(panel);
            LocalDeviceInfo.AddDevice(new BaseModelInfo("", "", "NO-SERIAL"));

            LocalDeviceInfo.ClearAllDevices();
            var saved = LocalDeviceInfo.GetSavedFlexDevices().Single();
            Assert.Equal("TS-1070-B-S", saved.Model);
            Assert.Equal("Active", saved.FlexCare);
            Assert.Equal("TouchPanel", saved.DeviceType);
            Assert.Equal("127.0.0.1", saved.IpAddress);

            var replacement = new BaseModelInfo("TS9", "6511400", "TS-1070-B-S") { DeviceType = DeviceType.TouchPanel };
            LocalDeviceInfo.SwapDevice(saved, replacement);
            LocalDeviceInfo.ClearAllDevices();
            Assert.Equal(new[] { "TS9" }, LocalDeviceInfo.GetSavedFlexDevices().Select(a => a.SerialNumber));

            LocalDeviceInfo.RemoveDevice(replacement);
            LocalDeviceInfo.ClearAllDevices();
            Assert.Empty(LocalDeviceInfo.GetSavedFlexDevices());

            Assert.Null(LocalDeviceInfo.ReadSubscriptionInfo());
            var room = JsonConvert.DeserializeObject<List<ZTrackShip>>(Rows)[1];
            Assert.True(LocalDeviceInfo.WriteSubscriptionInfo(room));
            var read = LocalDeviceInfo.ReadSubscriptionInfo();
            Assert.Equal("SUB-SAP1234567-0123456789", read.SubscriptionId);
            Assert.Equal("Test Customer", read.CustomerName);
            Assert.Equal(1000123d, read.CustomerNumber);
            Assert.Equal("2027-01-01", read.SubscriptionEnd);
        }

        [Fact]
        public void BaseModel_DetectedFromEmbeddedListAndAppliedToEngine()
        {
            var models = new BaseModelInfo().GetBaseInfo();
            var ln = models.Single(a => a.Baseboard == "UC-ENGINE-LN");
            Assert.Equal(UcModel.LN, ln.DeviceInfo.ModelType);

            SetResult("ClientAppVer", new AppInfo { AppMode = UcAppMode.Zoom, AppVersion = "5.10.3" });
            SetResult("BaseBoard", "UC-ENGINE-LN");
            SetResult("SerialNumber", "UCE1");
            SetResult("MacAddress", "00107F000001");
            SetResult("CrestronAppVer", "2.3.4");
            SetResult("ModelNumber", "6511500");

            var engine = new BaseModelInfo().GetUceDeviceInfo(ln);
            Assert.Equal("UC-ENGINE", engine.ModelName);
            Assert.Equal(UcModel.LN, engine.ModelType);
            Assert.Equal(UcAppMode.Zoom, engine.AppMode);
            Assert.Equal("UCE1", engine.SerialNumber);
            Assert.Equal(DeviceType.UcEngine, engine.DeviceType);
            Assert.False(engine.CanChangeSerial);
            Assert.Contains("TSW-760", GV.RemDisplayFilter);

            SetResult("ClientAppVer", null);
            Assert.Null(new BaseModelInfo().GetUceDeviceInfo(ln));
        }

        private void SetResult(string name, object value)
        {
            GV.UceInfoCommands.Single(c => c.Name == name).Result = value;
        }

        [Fact]
        public void Eula_AnswerStoredInRegistry()
        {
            Assert.False(FlexCareRegistry.GetEulaAgreement());
            FlexCareRegistry.SetEulaAgreement(true);
            Assert.True(FlexCareRegistry.GetEulaAgreement());
            FlexCareRegistry.SetEulaAgreement(false);
            Assert.False(FlexCareRegistry.GetEulaAgreement());
        }

        [Fact]
        public void HelpFiles_EmbeddedForExtraction()
        {
            var resources = typeof(GlobalVars).Assembly.GetType("FlexCare.Properties.Resources");
            foreach (var name in new[] { "FlexCareHelp", "Legal" })
            {
                var value = resources.GetProperty(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null, null);
                Assert.IsType<byte[]>(value);
            }
        }

        [Fact]
        public void ErrorList_ExportsAsJson()
        {
            var log = new ErrorLogger();
            log.Add(new InvalidOperationException("first"), "Startup");
            log.Add(new TimeoutException("second"), "Panel", "127.0.0.1");

            var json = JObject.Parse(JsonConvert.SerializeObject(log, Formatting.Indented));

            Assert.Equal(2, (int)json["NumberOfErrors"]);
            Assert.True((bool)json["HasErrors"]);
            Assert.Equal("Panel", (string)json["ErrorList"][1]["Note"]);
            Assert.Equal("127.0.0.1", (string)json["ErrorList"][1]["IpAddress"]);
            Assert.Equal("System.TimeoutException", (string)json["ErrorList"][1]["ExceptionType"]);
            Assert.Equal("second", (string)json["ErrorList"][1]["Exception"]["Message"]);
        }
    }
}
