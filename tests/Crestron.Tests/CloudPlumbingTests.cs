using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Crestron.Component.Models;
using Crestron.Utilities;
using Crestron.Utilities.CustomAuthorization.Helpers;
using Crestron.Utilities.CustomAuthorization.Models;
using Crestron.Utilities.DynamicSettings;
using Microsoft.Azure.Devices;
using Microsoft.ServiceBus.Messaging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using HydrogenUser = Crestron.Utilities.CustomAuthorization.Models.HydrogenUser;

namespace Crestron.Tests
{
    public class CloudPlumbingTests
    {
        private readonly ListLog log = new ListLog();

        private static async Task<T> Within<T>(Func<T> probe, int milliseconds = 5000) where T : class
        {
            var until = DateTime.UtcNow.AddMilliseconds(milliseconds);
            while (DateTime.UtcNow < until)
            {
                var value = probe();
                if (value != null) return value;
                await Task.Delay(20);
            }
            return probe();
        }

        private static DictionaryConfig Settings(params string[] pairs)
        {
            var config = new DictionaryConfig();
            for (int i = 0; i < pairs.Length; i += 2) config.AppSettings[pairs[i]] = pairs[i + 1];
            return config;
        }

        private static string Namespace() => "Endpoint=sb://ns" + Guid.NewGuid().ToString("N") + ".example/;SharedAccessKeyName=test;SharedAccessKey=key";

        [Fact]
        public void InMemoryCache_LoadsOnceAndForgetsOnRemove()
        {
            int loads = 0;
            var key = "key-" + Guid.NewGuid();
            Func<string> load = () => { loads++; return "value"; };

            Assert.Equal("value", CloudFixture.Cache.GetOrAddValue(key, load));
            Assert.Equal("value", CloudFixture.Cache.GetOrAddValue(key, load));
            CloudFixture.Cache.Remove(key);
            Assert.Null(CloudFixture.Cache.GetValue<string>(key));
            Assert.Equal(1, loads);
        }

        [Fact]
        public void RedisCache_KeepsValuesOnTheServer()
        {
            var cache = new RedisCacheServiceBuilder().BuildCacheService(CloudFixture.Redis, 5);
            var key = "key-" + Guid.NewGuid();
            int loads = 0;

            var first = cache.GetOrAddValue(key, () => { loads++; return new List<string> { "a", "b" }; });
            var second = new RedisCacheServiceBuilder().BuildCacheService(CloudFixture.Redis, 5).GetOrAddValue<List<string>>(key, () => { loads++; return null; });
            cache.Remove(key);

            Assert.Equal(new[] { "a", "b" }, second);
            Assert.Equal(1, loads);
            Assert.Null(cache.GetValue<List<string>>(key));
        }

        [Fact]
        public async Task IoTDeviceRegistry_RegistersOnce_KeepsTheKeyInRedis_AndRemoves()
        {
            var primary = "HostName=primary" + Guid.NewGuid().ToString("N") + ".example;SharedAccessKeyName=owner;SharedAccessKey=k";
            var failOver = "HostName=failover" + Guid.NewGuid().ToString("N") + ".example;SharedAccessKeyName=owner;SharedAccessKey=k";
            var failOverConfigs = new FailOverConfigs("east", new List<FailOverConfigs.FailOverConfig>
            {
                new FailOverConfigs.FailOverConfig { Id = "failoverconfig", Environments = new[] { new FailOverConfigs.Environments { EnvironmentName = "east", value = new[] { new FailOverConfigs.FailOverDetail { FailOverEnvName = "west", FailOverConnectionString = failOver } } } } },
                new FailOverConfigs.FailOverConfig { Id = "failoverRedisCacheConfig", Environments = new[] { new FailOverConfigs.Environments { EnvironmentName = "east", value = new[] { new FailOverConfigs.FailOverDetail { FailOverEnvName = "west", FailOverConnectionString = CloudFixture.Redis } } } } }
            });
            var config = Settings("IoThubConnectionString", primary, "Environment", "east", "RedisCacheConnectionString", CloudFixture.Redis, "IoTHubMaxRegistrationCount", "2");
            new CacheHelper(config, log, failOverConfigs);
            var registry = new IoTDeviceRegistryManager(config, log, failOverConfigs);
            var cid = "cid-" + Guid.NewGuid();

            var added = await registry.AddDeviceAsync(cid);
            var again = await registry.AddDeviceAsync(cid);

            Assert.Equal("east", added.Item2);
            Assert.Equal(added.Item1.Authentication.SymmetricKey.PrimaryKey, again.Item1.Authentication.SymmetricKey.PrimaryKey);
            Assert.Equal(added.Item1.Authentication.SymmetricKey.PrimaryKey, (string)CacheHelper.PrimaryCacheConnection.GetDatabase().StringGet(cid));
            Assert.Equal(primary.Split(';')[0].Substring(9), registry.GetIoTHubURI());

            config.AppSettings["IoTHubMaxRegistrationCount"] = "two";
            await registry.RemoveDevicesAsync(new List<string> { cid });
            Assert.NotNull(await RegistryManager.CreateFromConnectionString(primary).GetDeviceAsync(cid));
            Assert.True(CacheHelper.PrimaryCacheConnection.GetDatabase().KeyExists(cid));
            config.AppSettings["IoTHubMaxRegistrationCount"] = "2";

            await registry.RemoveDevicesAsync(new List<string> { cid });

            Assert.Null(await RegistryManager.CreateFromConnectionString(primary).GetDeviceAsync(cid));
            Assert.False(CacheHelper.PrimaryCacheConnection.GetDatabase().KeyExists(cid));
        }

        [Fact]
        public async Task IoTHubServiceClient_SendsADirectMethodAndReadsTheStatus()
        {
            var hub = "HostName=hub" + Guid.NewGuid().ToString("N") + ".example;SharedAccessKeyName=service;SharedAccessKey=k";
            await RegistryManager.CreateFromConnectionString(hub).AddDeviceAsync(new Microsoft.Azure.Devices.Device("online"));
            await RegistryManager.CreateFromConnectionString(hub).AddDeviceAsync(new Microsoft.Azure.Devices.Device("busy"));
            string received = null;
            InProcessHub.For(hub).ConnectDevice("online", (method, payload) => { received = method + " " + payload; return Task.FromResult(Tuple.Create(200, "{}")); });
            InProcessHub.For(hub).ConnectDevice("busy", (method, payload) => Task.FromResult(Tuple.Create(500, "{}")));
            var client = new IoTHubServiceClient(Settings("IoTHubConnStr", hub, "ApplicationInsightsInstrumentationKey", "00000000-0000-0000-0000-000000000000", "DefaultLogLevel", "Error"));

            Assert.True(await client.Send(new Crestron.CynolorMessage.Message { Cid = "online" }));
            Assert.StartsWith("receive {", received);
            Assert.False(await client.Send(new Crestron.CynolorMessage.Message { Cid = "busy" }));
            Assert.False(await client.Send(new Crestron.CynolorMessage.Message { Cid = "unknown" }));
        }

        [Fact]
        public async Task ServiceBus_ScheduledMessageReachesTheSubscription_UnlessCancelled()
        {
            var ns = Namespace();
            var config = Settings("ScheduledActions.ServiceBus.ConnectionString", ns, "ScheduledActions.TopicName", "actions", "ScheduledActions.SubscriptionName", "worker",
                "ServiceBusConnectionString", ns, "ServiceBusTopicName", "actions", "ScheduledActions.EnablePartitioning", "false", "ScheduledActions.EnforceMessageOrdering", "true");
            var publisher = new ServiceBusClient(config, log);
            new ServiceBusMessageHandler(config, log, "worker", new RuleDescription("all", null), null);
            var received = new ConcurrentQueue<string>();
            var handler = new ServiceBusMessageHandler(config, log, m => { received.Enqueue(m.GetBody<string>()); return Task.CompletedTask; });
            Assert.True(await handler.Start());

            var later = await publisher.PublishScheduledMessageAsync("p1", new { Name = "later" }, new Dictionary<string, string> { { "ScheduledInUTC", DateTime.UtcNow.AddSeconds(1).ToString("o") } }, "Reboot");
            await publisher.CancelScheduledMessageAsync(later);
            var now = await publisher.PublishScheduledMessageAsync("p1", new { Name = "now" }, null, "Reboot");

            Assert.NotEqual(0, now);
            Assert.Equal("{\"Name\":\"now\"}", await Within(() => received.TryPeek(out var body) ? body : null));
            await Task.Delay(1500);
            await handler.Stop();
            Assert.Single(received);
        }

        [Fact]
        public async Task DynamicSettingsListener_TellsConsumersOfChangedSettingsOnly()
        {
            var ns = Namespace();
            var config = Settings("ServiceBusConnectionString", ns, "ServiceBusTopicName", "settings");
            Microsoft.ServiceBus.NamespaceManager.CreateFromConnectionString(ns).CreateTopic(new TopicDescription("settings"));
            var db = new MemoryDocDB();
            var listener = new DynamicSettingsListener(db, log, (name, rule, handler) => new ServiceBusMessageHandler(config, log, name, rule, handler));
            var seen = new ConcurrentQueue<string>();
            listener.RegisterConsumer((s, settings) => seen.Enqueue(string.Join(",", settings.OrderBy(p => p.Key).Select(p => p.Key + "=" + p.Value))));
            var topic = TopicClient.CreateFromConnectionString(ns, "settings");
            var appName = System.Reflection.Assembly.GetEntryAssembly()?.GetName().Name;
            Func<string, BrokeredMessage> update = json => new BrokeredMessage(new MemoryStream(Encoding.UTF8.GetBytes(json))) { CorrelationId = appName };

            await topic.SendAsync(update("{\"Settings\":[{\"Key\":\"LogLevel\",\"Value\":\"Error\"}]}"));
            await topic.SendAsync(update("{\"Settings\":[{\"Key\":\"LogLevel\",\"Value\":\"Error\"}]}"));
            await topic.SendAsync(update("{\"Settings\":[{\"Key\":\"LogLevel\",\"Value\":\"Trace\"}]}"));

            await Within(() => seen.Count >= 2 ? "" : null);
            await Task.Delay(200);
            Assert.Equal(new[] { "LogLevel=Error", "LogLevel=Trace" }, seen.ToArray());
            Assert.NotEmpty(db.Collections.Values.SelectMany(c => c));
        }

        [Fact]
        public async Task EventHub_SentItemsReachTheRegisteredHandler_AndActivityLogsGoThere()
        {
            var ns = Namespace();
            var config = Settings("EventHubConnectionString", ns, "EventHubName", "telemetry", "EventHubs", "", "EventHubsActivityLog", "",
                "EventHubNameActivityLog", "telemetry", "StorageAccountName", "store", "StorageAccountKey", "key", "EventHubConsumerGroup", "$Default", "EventHubMessageEnqueuedTime", "15");
            var received = new ConcurrentQueue<string>();
            var handler = new EventHubMessageHandler(config, log, (offset, message, properties, system) => { received.Enqueue(message); return Task.CompletedTask; });
            Assert.True(await handler.Start());

            await new EventhubClient(config, log).Send("cid1", new { Cid = "cid1", Power = "On" });
            Assert.True(await new Activity_Log(config, log).Write(new ActivityLog { id = Guid.NewGuid(), Property = "PowerOn" }));
            await Assert.ThrowsAsync<ArgumentException>(() => new EventhubClient(config, log).Send("", new { }));
            await Assert.ThrowsAsync<ArgumentException>(() => new EventhubClient(config, log).Send(null, "cid1", "On", "s1"));

            await Within(() => received.Count >= 2 ? "" : null);
            await handler.Stop();
            Assert.Equal("{\"Cid\":\"cid1\",\"Power\":\"On\"}", received.First());
            Assert.Equal("PowerOn", (string)JObject.Parse(received.Last())["Property"]);
        }

        [Fact]
        public async Task Authorization_UsesTheCachedUserAccountAndRole()
        {
            Assert.NotNull(CloudFixture.Cache);
            var db = new MemoryDocDB();
            CrestronAuthorizeDIResolver.UserDB = db;
            CrestronAuthorizeDIResolver.AccountDB = db;
            CrestronAuthorizeAttribute.PrivilegedAccessPermissions = new[] { "CanManageEverything" };
            var account = Guid.NewGuid();
            db.Add("Users", new HydrogenUser { id = "admin", IsActive = true, Role = "SuperAdmin" + account, AccountId = account });
            db.Add("Users", new HydrogenUser { id = "gone", IsActive = false, Role = "SuperAdmin" + account, AccountId = account });
            db.Add("Accounts", new Account { id = account, IsActive = true });
            db.Add("RolePermissions", new RolePermissions { Role = "SuperAdmin" + account, Permissions = new[] { "CanManageEverything" } });
            var payload = new EvaluatePayload(new Dictionary<string[], object>(), new Dictionary<string[], object>(), null, "");

            var admin = await AuthorizationHelper.IsAuthorized("admin", new[] { "CanManageEverything" }, payload);
            var inactive = await AuthorizationHelper.IsAuthorized("gone", new[] { "CanManageEverything" }, payload);

            Assert.True(admin.Item1);
            Assert.Equal(Tuple.Create(false, "user_deactivated"), inactive);
            Assert.Equal(Tuple.Create(false, "user_not_found"), await AuthorizationHelper.IsAuthorized("nobody-" + account, new[] { "CanManageEverything" }, payload));
        }
    }
}
