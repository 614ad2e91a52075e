using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Crestron.Component.Models;
using Crestron.Device.Models;
using Hydrogen.TestHosts;
using Net.IOTHUB.FCS;
using Net.IOTHUB.Hydrogen;
using Net.IOTHUB.Hydrogen.Devices;
using Net.IOTHUB.Hydrogen.Enums;
using Net.IOTHUB.Hydrogen.Events;
using Newtonsoft.Json.Linq;
using Xunit;

namespace NetIOTHUB.Tests
{
    public class HydrogenMgrTests
    {
        const string HubKey = "c2VjcmV0LWRldmljZS1rZXktZm9yLXRlc3Rz";

        sealed class Session : IDisposable
        {
            public readonly HubProcess Hub = new HubProcess(HubKey);
            public readonly HydrogenMgr Mgr;
            public readonly BlockingCollection<FCSRegisterStatusEvent> Registrations = new BlockingCollection<FCSRegisterStatusEvent>();
            public readonly BlockingCollection<HydrogenConnectionStatus> Links = new BlockingCollection<HydrogenConnectionStatus>();
            public readonly BlockingCollection<HydrogenDeviceUpdateEventArgs> Updates = new BlockingCollection<HydrogenDeviceUpdateEventArgs>();

            public Session(string fcsResponse = null)
            {
                if (fcsResponse != null) Hub.Answer(fcsResponse);
                Mgr = new HydrogenMgr(new HydrogenDetails
                {
                    URL = Hub.Url + "{id}",
                    Cid = "00-10-7f-12-34-56_-1",
                    MacAddress = "00.10.7f.12.34.56",
                    Model = "UC-ENGINE",
                    SerialNumber = "SN1",
                    FirmwareVersion = "1.2.3"
                });
                Mgr.FSCRegistrationStatusEvent += (s, e) => Registrations.Add(e);
                Mgr.HydrogenConnectionStatusEvent += (s, e) => Links.Add(e.Status);
                Mgr.HydrogenDeviceUpdateEvent += (s, e) => Updates.Add(e);
                Mgr.Initialize();
            }

            public void RegisterAndConnect()
            {
                Mgr.RegisterDevice().Wait(10000);
                Assert.True(Registrations.TryTake(out var reg, 10000));
                Assert.Equal(DeviceRegistrationStatus.RegistrationSuccessful, reg.eStatus);
                Assert.True(Links.TryTake(out var link, 10000));
                Assert.Equal(HydrogenConnectionStatus.Connected, link);
                // the method handlers are set right after the link opens
                Thread.Sleep(300);
            }

            public void Dispose()
            {
                Mgr.Dispose();
                Hub.Dispose();
            }
        }

        [Fact]
        public void RegistersWithFirstContactAndConnectsToHub()
        {
            using (var s = new Session())
            {
                s.RegisterAndConnect();

                Assert.Equal("/api/devices/00-10-7f-12-34-56_-1", s.Hub.LastPath);
                JObject posted = JObject.Parse(s.Hub.LastBody);
                Assert.Equal("00-10-7f-12-34-56_-1", (string)posted["Cid"]);
                Assert.Equal("UC-ENGINE", (string)posted["Model"]);
                Assert.True(s.Mgr.IsRegistered);
                Assert.Equal(1, s.Mgr.IoTHeartbeatInterval);
                Assert.Equal("00-10-7f-12-34-56_-1", s.Hub.ConnectedDeviceId);
                Assert.True(s.Mgr.ConnectedToHydrogen);
            }
        }

        [Fact]
        public void RefusedOrFailedRegistrationReportsStatusAndDoesNotConnect()
        {
            string refused = new JObject { ["Owned"] = false, ["Status"] = "BadMacID", ["Reason"] = "bad mac", ["HttpsRegistrationRetryInterval"] = 3 }.ToString();
            using (var s = new Session(refused))
            {
                s.Mgr.RegisterDevice().Wait(10000);
                Assert.True(s.Registrations.TryTake(out var reg, 5000));
                Assert.Equal(DeviceRegistrationStatus.BadMacID, reg.eStatus);
                Assert.Equal("bad mac", reg.StatusMessage);
                Assert.Equal(3, s.Mgr.HttpsRegistrationRetryInterval);
                Assert.False(s.Mgr.IsRegistered);
                Assert.False(s.Hub.Connected.Wait(500));

                s.Hub.Answer(null); // HTTP 500
                s.Mgr.RegisterDevice().Wait(10000);
                Assert.True(s.Registrations.TryTake(out reg, 5000));
                Assert.Equal(DeviceRegistrationStatus.RegistrationFailed, reg.eStatus);
            }
        }

        [Fact]
        public void UnreadableRegistrationAnswerWaitsToRetryAndCancelEndsIt()
        {
            using (var s = new Session("{}"))
            {
                var registering = s.Mgr.RegisterDevice();
                Assert.False(registering.Wait(2000));
                s.Mgr.CancelFCSRegistration();
                Assert.True(registering.Wait(5000));
                Assert.False(s.Mgr.IsRegistered);
            }
        }

        [Fact]
        public void EachOperationOfACloudChangeRaisesItsOwnUpdate()
        {
            var mgr = new HydrogenMgr(new HydrogenDetails());
            var types = new List<MessageType>();
            mgr.HydrogenDeviceUpdateEvent += (s, e) => types.Add(e.Type);
            var ops = new List<DeviceOperation>
            {
                new DeviceOperation { TargetObject = "CameraAccessory", Operation = DeviceOperation.OperationEnum.SetPartial },
                new DeviceOperation { TargetObject = "IpTable", Operation = DeviceOperation.OperationEnum.SetPartial }
            };
            var change = JObject.Parse("{\"CameraAccessory\":{\"Version\":\"1\"},\"IpTable\":{\"Version\":\"1\"}}").ToObject<Device>();

            Assert.True(mgr.ProcessTelemetryDeviceCommand(new TelemetryDevice { Device = change, Action = new MergeAction { Operations = ops } }));
            Assert.Equal(new List<MessageType> { MessageType.CameraAccessory, MessageType.IpTable }, types);
        }

        [Fact]
        public void TelemetryGoesThroughTheMinuteThrottle()
        {
            using (var s = new Session())
            {
                s.RegisterAndConnect();
                for (int i = 0; i < 12; i++)
                    s.Mgr.SendCameraUpdateToHydrogen(new Device { cid = "dev" + i });

                var sent = s.Hub.Collect("Device", 12, 5000);
                // at most ten a minute, however the sends fall across the queue's ticks
                Assert.Equal(10, sent.Count);
                Assert.Equal("Put", (string)sent[0]["properties"]["Type"]);
                JObject body = JObject.Parse((string)sent[0]["text"]);
                Assert.Equal("CameraAccessory", (string)body["Action"]["Operations"][0]["TargetObject"]);
            }
        }

        [Fact]
        public void DirectMethodsFromTheHubReachTheDevice()
        {
            using (var s = new Session())
            {
                s.RegisterAndConnect();

                var ping = s.Hub.Invoke("ping", "{}");
                Assert.Equal(200, ping.Item1);
                Assert.Equal("00-10-7f-12-34-56_-1", (string)JObject.Parse(ping.Item2)["DeviceId"]);
                Assert.Equal(500, s.Hub.Invoke("ping", "").Item1);

                string reboot = new JObject
                {
                    ["Type"] = "Telemetry", ["Stype"] = "Notification", ["Cid"] = "x",
                    ["Notification"] = new JObject { ["Content"] = "Reboot" }
                }.ToString();
                Assert.Equal(200, s.Hub.Invoke("receive", reboot).Item1);
                Assert.True(s.Updates.TryTake(out var update, 5000));
                Assert.Equal(MessageType.Reboot, update.Type);

                // a subscriber that flags failure turns the answer into 500
                s.Mgr.HydrogenDeviceUpdateEvent += (o, e) => s.Mgr.ProcessRequestFailed = true;
                Assert.Equal(500, s.Hub.Invoke("receive", reboot).Item1);

                Assert.Equal(501, s.Hub.Invoke("unknown", "{}").Item1);
            }
        }
    }
}
