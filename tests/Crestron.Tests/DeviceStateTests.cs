using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using Crestron.Component.Models;
using Crestron.Utilities;
using Crestron.Utilities.Helpers;
using Crestron.Utilities.ScheduledActions;
using Microsoft.Azure.Documents;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;


namespace Crestron.Tests
{
    public class DeviceStateTests
    {
        private readonly ListLog log = new ListLog();

        [Fact]
        public void CompareDeviceState_TrueOnlyWhenTheReportChangesNothing()
        {
            var stored = JObject.Parse("{\"Proxy\":{\"Enabled\":true,\"Port\":80}}");
            var comparer = new JTokenComparer(null);

            Assert.True(CompareUtility.CompareDeviceState(stored, JObject.Parse("{\"Proxy\":{\"Port\":80}}"), "Proxy", "cid1", comparer, log));
            Assert.False(CompareUtility.CompareDeviceState(stored, JObject.Parse("{\"Proxy\":{\"Port\":81}}"), "Proxy", "cid1", comparer, log));
            Assert.False(CompareUtility.CompareDeviceState(stored, JObject.Parse("{\"Other\":{}}"), "Other", "cid1", comparer, log));
        }

        [Fact]
        public void DocumentMerge_AppliesEachOperationToTheTarget()
        {
            var original = JObject.Parse("{\"A\":{\"X\":1,\"Y\":2},\"B\":1}");
            var update = JObject.Parse("{\"A\":{\"Y\":3}}");

            var partial = DocumentMerge.Merge(original, update, "A", DeviceOperation.OperationEnum.SetPartial, log);
            var full = DocumentMerge.Merge(original, update, "A", DeviceOperation.OperationEnum.SetFull, log);
            var refused = DocumentMerge.Merge(original, update, "A", DeviceOperation.OperationEnum.NA, log);
            var whole = DocumentMerge.Merge(original, update, "", DeviceOperation.OperationEnum.SetFull, log);

            Assert.True(JToken.DeepEquals(JObject.Parse("{\"A\":{\"X\":1,\"Y\":3},\"B\":1}"), partial));
            Assert.True(JToken.DeepEquals(JObject.Parse("{\"A\":{\"Y\":3},\"B\":1}"), full));
            Assert.True(JToken.DeepEquals(original, refused));
            Assert.True(JToken.DeepEquals(update, whole));
            Assert.Contains(log.Lines, l => l.StartsWith("Error: Invalid operation"));
        }

        [Fact]
        public void DeliveryStatusUnion_ReplacesOperationsByTargetAndKeepsResults()
        {
            var original = new MergeAction { Operations = new List<DeviceOperation> { new DeviceOperation { TargetObject = "A" }, new DeviceOperation { TargetObject = "B" } } };
            var results = new List<Result> { new Result { OperationState = Result.OperationStateEnum.Applied } };
            var update = new MergeAction { DeliveryState = DeliveryStateEnum.Delivered, Operations = new List<DeviceOperation> { new DeviceOperation { TargetObject = "B", Results = results }, new DeviceOperation { TargetObject = "C" } } };

            original.Union(update);

            Assert.Equal(new[] { "A", "B", "C" }, original.Operations.Select(o => o.TargetObject));
            Assert.Same(results, original.Operations[1].Results);
            Assert.Equal(DeliveryStateEnum.Delivered, original.DeliveryState);
        }

        public class ReadonlyItem
        {
            [DeviceReadonly] public string Status { get; set; }
            public string Name { get; set; }
            public List<ReadonlyItem> Children { get; set; }
            [DeviceReadonly, Password] public string Secret { get; set; }
        }

        [Fact]
        public void NullProperties_NullsReadonlyPropertiesOnACopy_AndHonoursTheExclusionType()
        {
            var item = new ReadonlyItem { Status = "on", Name = "n", Secret = "s", Children = new List<ReadonlyItem> { new ReadonlyItem { Status = "child", Name = "c" } } };

            var copy = DeviceReadonlyAttribute.NullProperties(item);
            Assert.Null(copy.Status);
            Assert.Null(copy.Children[0].Status);
            Assert.Equal("c", copy.Children[0].Name);
            Assert.Equal("on", item.Status);

            NullObjectProperties.NullPropertiesPrivate(item, typeof(DeviceReadonlyAttribute), typeof(PasswordAttribute));
            Assert.Null(item.Status);
            Assert.Null(item.Children[0].Status);
            Assert.Equal("s", item.Secret);
        }

        public class ReadonlyNode
        {
            [DeviceReadonly] public string Status { get; set; }
            public ReadonlyNode Parent { get; set; }
            public List<ReadonlyNode> Children { get; set; }
        }

        [Fact]
        public void NullPropertiesPrivate_WalksAChildThatPointsBackToItsParentOnce()
        {
            var parent = new ReadonlyNode { Status = "on", Children = new List<ReadonlyNode>() };
            parent.Children.Add(new ReadonlyNode { Status = "child", Parent = parent });

            NullObjectProperties.NullPropertiesPrivate(parent, typeof(DeviceReadonlyAttribute));

            Assert.Null(parent.Status);
            Assert.Null(parent.Children[0].Status);
            Assert.Same(parent, parent.Children[0].Parent);
        }

        [Fact]
        public void GetDatabseClasses_FindsTheDocumentTypes()
        {
            var classes = DatabaseDocumentAttribute.GetDatabseClasses();

            Assert.True(classes.ContainsKey(nameof(Crestron.Device.Models.DeviceList)));
            Assert.False(classes.ContainsKey(nameof(MergeAction)));
        }

        private static Crestron.Device.Models.Device Outstanding(string target)
            => new Crestron.Device.Models.Device { cid = "cid1", Region = "EU", UserDeviceName = "Lobby", Action = new MergeAction { Operations = new List<DeviceOperation> { new DeviceOperation { TargetObject = target } } } };

        [Fact]
        public void HiddenAndNullableSanitization_ClearSettingsOnlyWhenTheDependentValueMatches()
        {
            var hidden = new List<HiddenTargetObjects> { new HiddenTargetObjects { TargetObject = "Proxy", HiddenTargetObjectProperties = new List<HiddenTargetObjectProperties> { new HiddenTargetObjectProperties { DependentProperty = "Region", DependentValue = "EU", HideSettings = new List<string> { "UserDeviceName" } } } } };
            var nullable = new List<NullableTargetObjects> { new NullableTargetObjects { TargetObject = "Proxy", NullableTargetObjectProperties = new List<NullableTargetObjectProperties> { new NullableTargetObjectProperties { DependentProperty = "Region", DependentValue = "US", NullableSettings = new List<string> { "UserDeviceName" } } } } };

            var hiddenResult = HiddenSettingsSanitization.SanitizeHiddenSettings(hidden, Outstanding("Proxy"), new Crestron.Device.Models.Device(), log);
            var otherTarget = HiddenSettingsSanitization.SanitizeHiddenSettings(hidden, Outstanding("Sip"), new Crestron.Device.Models.Device(), log);
            var nullableResult = NullableSettingsSanitization.SanitizeNullableSettings(nullable, Outstanding("Proxy"), log);

            Assert.Equal(JTokenType.Null, hiddenResult["UserDeviceName"].Type);
            Assert.Equal("Lobby", (string)otherTarget["UserDeviceName"]);
            Assert.Equal("Lobby", (string)nullableResult["UserDeviceName"]);
        }

        [Fact]
        public void PreviewSanitization_ClearsEachUnavailableImageOfTheList()
        {
            var preview = JObject.Parse("{\"IsPreviewOutputEnabled\":false,\"ImageList\":{\"1\":{\"IsImageAvailable\":false,\"Name\":\"a.png\",\"Width\":640},\"2\":{\"IsImageAvailable\":true,\"Name\":\"b.png\"}}}");

            var result = new Crestron.Device.Models.Preview().SanitizeDependencies(preview);

            Assert.Equal(new[] { "1", "2" }, ((JObject)result["ImageList"]).Properties().Select(p => p.Name));
            Assert.Equal(JTokenType.Null, result["ImageList"]["1"]["Name"].Type);
            Assert.Equal(JTokenType.Null, result["ImageList"]["1"]["Width"].Type);
            Assert.Equal("b.png", (string)result["ImageList"]["2"]["Name"]);
        }

        [Fact]
        public void DSTRemovedTimezonesHelper_LoadsFromTheReferenceCollection()
        {
            var db = new MemoryDocDB();
            db.Add("ReferenceData", new DSTRemovedTimezones { id = "DSTRemovedTimezones", Timezones = new List<DSTRemovedTimezone> { new DSTRemovedTimezone { Id = "Jordan Standard Time" } } });

            var helper = new DSTRemovedTimezonesHelper(db, new DictionaryConfig(), log);

            Assert.Single(helper.GetDSTRemovedTimezones());
            Assert.NotNull(helper.GetDSTRemovedTimezone("Jordan Standard Time"));
            Assert.Null(helper.GetDSTRemovedTimezone("UTC"));
            Assert.Null(new DSTRemovedTimezonesHelper(new MemoryDocDB(), new DictionaryConfig(), log).GetDSTRemovedTimezone("UTC"));
        }

        private class GatedHub : IEventHubClient
        {
            public readonly List<string> Sent = new List<string>();
            public readonly TaskCompletionSource<bool> Gate = new TaskCompletionSource<bool>();

            public Task Send<T>(string EventHubPartitionKey, T item) => Task.CompletedTask;

            public async Task Send<T>(string Region, string EventHubPartitionKey, T item, string scheduledId = null)
            {
                Sent.Add(EventHubPartitionKey + ":" + ((Crestron.Device.Models.Device)(object)item).Action.Operations[0].TargetObject);
                if (Sent.Count == 1) await Gate.Task;
            }
        }

        private static Crestron.Device.Models.Device Pending(Crestron.Device.Models.Device device, params string[] targets)
        {
            device.Action = new MergeAction { Operations = targets.Select(t => new DeviceOperation { TargetObject = t }).ToList() };
            return device;
        }

        [Fact]
        public async Task SendDeviceState_TwoDevicesSideBySide_EachComparesByItsOwnCaseSensitivePaths()
        {
            var hub = new GatedHub();
            var config = new DictionaryConfig();

            var first = DeviceComparer.SendDeviceState(
                new Crestron.Device.Models.Device { cid = "A", Localization = new Localization { Name = "Lobby" }, Bluetooth = new Bluetooth { FriendlyName = "Room" } },
                Pending(new Crestron.Device.Models.Device { cid = "A", Localization = new Localization { Name = "Hall" }, Bluetooth = new Bluetooth { FriendlyName = "ROOM" } }, "Localization", "Bluetooth"),
                log, hub, config, null);
            await DeviceComparer.SendDeviceState(new Crestron.Device.Models.Device { cid = "B", Localization = new Localization { Name = "Lobby" } },
                Pending(new Crestron.Device.Models.Device { cid = "B", Localization = new Localization { Name = "LOBBY" } }, "Localization"), log, hub, config, null);
            hub.Gate.SetResult(true);
            await first;

            Assert.Equal(new[] { "A:Localization", "A:Bluetooth" }, hub.Sent);
        }

        [Fact]
        public async Task SendDeviceState_FullAppSet_IsSentWhenTheDesiredStateHasNoPanels()
        {
            var hub = new GatedHub();
            hub.Gate.SetResult(true);
            var original = new Crestron.Device.Models.Device { cid = "A", App = new App { Config = new Settings { DeviceAppModel = "Old", TouchPanel = new TouchPanel { Panels = new Dictionary<string, Crestron.Utilities.Models.ObjectComponents.TouchPanel.Panels> { ["1"] = new Crestron.Utilities.Models.ObjectComponents.TouchPanel.Panels { Model = "TSW", Ipid = 3 } } } } } };
            var desired = Pending(new Crestron.Device.Models.Device { cid = "A", App = new App { Config = new Settings { DeviceAppModel = "New" } } }, "App");
            desired.Action.Operations[0].Operation = DeviceOperation.OperationEnum.SetFull;

            await DeviceComparer.SendDeviceState(original, desired, log, hub, new DictionaryConfig(), null);

            Assert.Equal(new[] { "A:App" }, hub.Sent);
        }

        private static DocumentClientException ClientException(HttpStatusCode status)
        {
            var ctor = typeof(DocumentClientException).GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .First(c => c.GetParameters().Any(p => p.ParameterType == typeof(HttpStatusCode?)) && c.GetParameters().First().ParameterType == typeof(string));
            var args = ctor.GetParameters().Select(p => p.ParameterType == typeof(string) ? "failed" : p.ParameterType == typeof(HttpStatusCode?) ? (object)(HttpStatusCode?)status : null).ToArray();
            return (DocumentClientException)ctor.Invoke(args);
        }

        [Fact]
        public async Task RetryDo_RetriesOnlyPreconditionFailures()
        {
            int calls = 0;
            var value = await Retry.Do(3, TimeSpan.Zero, log, async () => { await Task.Yield(); if (++calls < 3) throw ClientException(HttpStatusCode.PreconditionFailed); return "done"; });
            Assert.Equal("done", value);
            Assert.Equal(3, calls);

            calls = 0;
            await Assert.ThrowsAsync<DocumentClientException>(() => Retry.Do<string>(3, TimeSpan.Zero, log, () => { calls++; throw ClientException(HttpStatusCode.NotFound); }));
            Assert.Equal(1, calls);

            await Assert.ThrowsAsync<InvalidOperationException>(() => Retry.Do<string>(3, TimeSpan.Zero, log, () => throw new InvalidOperationException()));
        }
    }
}
