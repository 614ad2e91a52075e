using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Crestron.Utilities;

namespace Crestron.Tests
{
    /// <summary>
    /// Shared process state of the cloud tests: the static cache (in memory) and a Redis server on
    /// 127.0.0.1. CRESTRON_TEST_REDIS (host:port) names a running server; otherwise redis-server is
    /// started on a free port and stopped when the test run ends.
    /// </summary>
    public static class CloudFixture
    {
        public static readonly ListLog Log = new ListLog();
        public static readonly DictionaryConfig Config = new DictionaryConfig();
        private static readonly Lazy<string> redis = new Lazy<string>(StartRedis);

        static CloudFixture()
        {
            Config.AppSettings["StaticCacheProvider"] = "InMemory";
            Config.AppSettings["StaticCacheConnectionString"] = "";
            CacheProvider.CacheService(Config, Log);
            CrestronAuthorizeDIResolver.Config = Config;
            CrestronAuthorizeDIResolver.Log = Log;
        }

        public static ICacheService Cache => CacheProvider.CacheService("StaticCacheConnectionString");

        /// <summary>host:port of the Redis server.</summary>
        public static string Redis => redis.Value;

        private static string StartRedis()
        {
            var given = Environment.GetEnvironmentVariable("CRESTRON_TEST_REDIS");
            if (!string.IsNullOrEmpty(given)) return given;

            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var dir = Path.Combine(Path.GetTempPath(), "crestron-redis-" + port);
            Directory.CreateDirectory(dir);
            // A shell watches this process and stops the server once it is gone.
            var self = Process.GetCurrentProcess().Id;
            Process.Start(new ProcessStartInfo("/bin/sh", "-c \"redis-server --port " + port + " --bind 127.0.0.1 --save '' --appendonly no --dir '" + dir + "' & r=$!; while kill -0 " + self + " 2>/dev/null; do sleep 1; done; kill $r\"")
            {
                UseShellExecute = false,
                CreateNoWindow = true
            });
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using (var client = new TcpClient("127.0.0.1", port)) return "127.0.0.1:" + port;
                }
                catch (SocketException) { Thread.Sleep(50); }
            }
            throw new InvalidOperationException("redis-server did not start on port " + port);
        }
    }
}
