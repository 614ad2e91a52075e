using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Crestron.Component.Models;
using Crestron.Utilities;
using Crestron.Utilities.ReModelledObject;
using Crestron.Utilities.ReModelledObject.Models;
using Crestron.Utilities.EncryptPassword.Helpers;
using Crestron.Utilities.Helpers;
using Crestron.Utilities.VersionComparison;
using Newtonsoft.Json.Linq;
using Xunit;
using ReModelledComponent = Crestron.Utilities.ReModelledObject.Models.Component;

namespace Crestron.Tests
{
    public class CrestronLibraryTests
    {
        [Fact]
        public void JsonDiff_ReportsOnlyChangedFields_AndIgnoresCaseOutsideCaseSensitivePaths()
        {
            var source = JObject.Parse("{\"A\":\"On\",\"B\":{\"C\":1,\"D\":2},\"E\":[1,2]}");
            var target = JObject.Parse("{\"A\":\"on\",\"B\":{\"C\":1,\"D\":3},\"E\":[1,2],\"F\":true}");

            var diff = JsonDiff.Diff(source, target, new JTokenComparer(null));

            Assert.True(JToken.DeepEquals(JObject.Parse("{\"B\":{\"D\":3},\"F\":true}"), diff));
            Assert.Null(JsonDiff.Diff(source, (JObject)source.DeepClone(), new JTokenComparer(null)));
        }

        [Fact]
        public void JsonDiff_GetSourceFieldsGivesTheOldValueOfAFieldThatBecameAnArray()
        {
            var source = JObject.Parse("{\"A\":1,\"B\":{\"C\":1}}");
            var target = JObject.Parse("{\"A\":[1],\"B\":[2]}");

            Assert.True(JToken.DeepEquals(source, JsonDiff.GetSourceFields(source, target, new JTokenComparer(null))));
        }

        [Fact]
        public void DeviceNotification_AFailedTokenFetchFailsTheSendAndLeavesLaterSendsFree()
        {
            // A domain of its own, so the token library it loads is not left in this one, where
            // other tests list every loaded type.
            var domain = AppDomain.CreateDomain("notification", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.DoCallBack(() =>
                {
                    var config = new DictionaryConfig { AppSettings = { ["DeviceHub"] = "DeviceHub", ["RTNServer"] = "http://127.0.0.1:9/" } };
                    var notification = new microservice_RTN_lib.DeviceNotification(config, new ListLog());
                    var args = new microservice_RTN_lib.Models.DeviceRTNEventArgs { AccountId = Guid.NewGuid(), objectEnum = microservice_RTN_lib.Models.ObjectType.Device };

                    Assert.False(notification.SendRTNNotification(args).Result);
                    Assert.False(notification.SendRTNNotification(args).Result);
                });
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        [Fact]
        public async Task ChangeFeedMessageHandler_ABatchTheCallbackFailsOnFailsForTheProcessor()
        {
            var config = new DictionaryConfig { AppSettings = { ["ApplicationInsightsInstrumentationKey"] = "00000000-0000-0000-0000-000000000000" } };
            foreach (var key in "monitoredUri monitoredSecretKey monitoredDbName monitoredCollectionName monitoredThroughput leaseUri leaseSecretKey leaseDbName leaseCollectionName leaseThroughput ChangeFeedTimeWindow".Split(' '))
                config.AppSettings[key] = null;
            var handler = new ChangeFeedMessageHandler(config, new ListLog(), docs => throw new InvalidOperationException("batch failed"));
            var process = typeof(ChangeFeedMessageHandler).GetMethod("ProcessDocuments", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);

            await Assert.ThrowsAsync<InvalidOperationException>(() => (Task)process.Invoke(handler, new object[] { new List<Microsoft.Azure.Documents.Document>() }));
        }

        [Fact]
        public void JTokenComparer_CaseSensitivePathsCompareWithCase()
        {
            var x = JObject.Parse("{\"Name\":\"Room\"}");
            var y = JObject.Parse("{\"Name\":\"ROOM\"}");

            Assert.Equal(0, new JTokenComparer(null).Compare(x, y));
            Assert.NotEqual(0, new JTokenComparer(new[] { "Name" }).Compare(x, y));
        }

        [Fact]
        public void FWSIP_2_1_3_DownscaleKeepsItsOwnVersionAndField()
        {
            var doc = JObject.Parse("{\"Version\":\"2.1.3\",\"OutBoundProxyPortPort\":5060}");

            var result = new FWSIP_2_1_3().Downscale(doc);

            Assert.Equal(5060, (int)result["OutBoundProxyPortPort"]);
        }

        [Fact]
        public void MsTeams_DownscaleKeepsTheWaitTimeForATwoDigitMinorVersion()
        {
            var doc = JObject.Parse("{\"Version\":\"2.10.0\",\"PhoneLock\":true,\"PhoneLockWaitTimeMinutes\":5}");

            var result = new MsTeams().Downscale(doc);

            Assert.Equal(5f, (float)result["PhoneLockWaitTimeMinutes"]);
        }

        [Fact]
        public void ThirdPartyApplications_DownscaleTo270GivesTheLegacySignMode()
        {
            var doc = JObject.Parse("{\"Version\":\"2.7.0\",\"Mode\":\"TwentyTwoMilesADSign\"}");

            var result = new ThirdPartyApplications().Downscale(doc);

            Assert.Equal("22MilesADSign", (string)result["Mode"]);
        }

        [Fact]
        public void InMemoryCache_AddOrUpdateDropsAnEntryWhenTheKeyItDependsOnChanges()
        {
            var cache = new InMemoryCacheService();
            var parent = "parent-" + Guid.NewGuid();
            var child = "child-" + Guid.NewGuid();

            cache.AddOrUpdate(parent, "a", null);
            cache.AddOrUpdate(child, "b", null, parent);
            cache.AddOrUpdate(parent, "c", null);

            Assert.Null(cache.GetValue<string>(child));
        }

        [Fact]
        public void MaskProperties_MasksPasswordsOnACopy()
        {
            var r25 = new R25 { Password = "secret", Username = "admin" };

            var masked = MaskPassword.MaskProperties(r25);

            Assert.Equal("****", masked.Password);
            Assert.Equal("admin", masked.Username);
            Assert.Equal("secret", r25.Password);
        }

        [Fact]
        public void TranslateActivityLog_ShowsAChangedTeamsPasswordWithoutItsValues()
        {
            var mapping = new System.Collections.Generic.Dictionary<string, TranslationEntry> { ["teams-video-password"] = new TranslationEntry { label = "Teams password" } };
            var activity = new ActivityLog { Property = "teams-video-password", OriginalValue = "old-secret", UpdatedValue = "new-secret" };

            var shown = new Translations().TranslateActivityLog(activity, mapping, new ListLog()).DisplayedValue;

            Assert.Contains("Teams password", shown);
            Assert.DoesNotContain("secret", shown);
        }

        [Fact]
        public void VersionCompare_OrdersNumerically()
        {
            Assert.True("2.10.0".Compare("2.9.0") > 0);
            Assert.Equal(0, "2.1.3".Compare("2.1.3"));
        }

        private static OptionVersion Adds(string version, string code)
            => new OptionVersion { Version = version, AddedValues = new List<OptionValue> { new OptionValue { Code = code, Value = code } } };

        [Fact]
        public void GetUnsupportedOptionPaths_ChecksEachGroupAgainstItsOwnValuesUpToTheDeviceVersion()
        {
            var db = new MemoryDocDB();
            OptionGroupDIResolver.OptionGroupDB = db;
            db.Add("OptionGroups", new DeviceModelOptionGroups { id = "tsw", DocumentType = nameof(DeviceModelOptionGroups), DeviceModel = "TSW", OptionGroupsMetaData = new List<OptionGroupsMetaData>
            {
                new OptionGroupsMetaData { ObjectPath = "SystemClock.TimeZone", OptionGroupName = "TimeZones" },
                new OptionGroupsMetaData { ObjectPath = "Localization.Language", OptionGroupName = "Languages" }
            } });
            db.Add("OptionGroups", new OptionGroup { id = "tz", OptionGroupName = "TimeZones", OptionGroupPath = "SystemClock.TimeZone", OptionVersionPath = "SystemClock.TimeZoneOptionsVersion",
                OptionVersions = new List<OptionVersion> { Adds("1.9", "Europe/Paris"), Adds("1.10", "Asia/Tokyo") } });
            db.Add("OptionGroups", new OptionGroup { id = "lang", OptionGroupName = "Languages", OptionGroupPath = "Localization.Language", OptionVersionPath = "Localization.LanguageOptionsVersion",
                OptionVersions = new List<OptionVersion> { Adds("1.0", "en") } });
            var original = JObject.Parse("{\"SystemClock\":{\"TimeZone\":\"Asia/Tokyo\",\"TimeZoneOptionsVersion\":\"1.10\"},\"Localization\":{\"Language\":\"en\",\"LanguageOptionsVersion\":\"1.0\"}}");
            var update = JObject.Parse("{\"SystemClock\":{\"TimeZone\":\"Europe/Paris\"},\"Localization\":{\"Language\":\"Europe/Paris\"}}");

            Assert.Equal(new[] { "Localization.Language" }, OptionGroupOperations.GetUnsupportedOptionPaths("TSW", update, original));
        }

        private static UpdatedObject Moves(string version, string oldPath, string newPath)
            => new UpdatedObject { Version = version, TransformedObjects = new List<TransformedObject> { new TransformedObject { OldPath = oldPath, NewObject = new ReModelledComponent { ComponentName = "Localization", Path = newPath } } } };

        [Fact]
        public void DownscaleReModelledObjects_UndoesNewerMovesFromTheNewestBackToTheDeviceLayout()
        {
            var db = new MemoryDocDB();
            db.Add("ReModelledObjects", new ReModelledObjects { Component = "Localization", UpdatedObjects = new List<UpdatedObject>
            {
                Moves("2.10.0", "Localization.Name", "Localization.Latitude"),
                Moves("2.11.0", "Localization.Latitude", "Localization.Longitude")
            } });
            ReModelledObjectDIResolver.Config = new DictionaryConfig { AppSettings = { ["DocumentDBCollectionReModelledObjects"] = "ReModelledObjects" } };
            ReModelledObjectDIResolver.DocDB = db;
            var original = JObject.Parse("{\"cid\":\"c1\",\"Localization\":{\"Version\":\"2.9.0\"}}");
            var update = JObject.Parse("{\"cid\":\"c1\",\"Localization\":{\"Longitude\":\"Lobby\"}}");

            var result = ReModelledObjectOperations.DownscaleReModelledObjects(update, original);

            Assert.Equal("Lobby", (string)result["Localization"]["Name"]);
            Assert.Null((string)result["Localization"]["Latitude"]);
            Assert.Null((string)result["Localization"]["Longitude"]);
        }

        [Fact]
        public async Task ForEachAsync_FailsWhenAnItemFails_EvenWhileOthersWaitForASlot()
        {
            var error = await Assert.ThrowsAsync<AggregateException>(() => new[] { 1, 2, 3 }.ForEachAsync(i => { if (i == 1) throw new InvalidOperationException("item 1"); }, 1));

            Assert.Equal("item 1", error.InnerExceptions.Single().Message);
        }
    }
}
