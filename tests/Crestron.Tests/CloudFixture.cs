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
    /// Shared process state of the cloud tests: the static cache (in memory), a Redis server and an
    /// Azurite storage server on 127.0.0.1, each started once on free ports and stopped when the
    /// test run ends.
    /// </summary>
    public static class CloudFixture
    {
        public static readonly ListLog Log = new ListLog();
        public static readonly DictionaryConfig Config = new DictionaryConfig();
        private static readonly Lazy<string> redis = new Lazy<string>(StartRedis);
        private static readonly Lazy<string> storage = new Lazy<string>(StartAzurite);

        static CloudFixture()
        {
            Config.AppSettings["StaticCacheProvider"] = "InMemory";
            Config.AppSettings["StaticCacheConnectionString"] = "";
            CacheProvider.CacheService(Config, Log);
            CrestronAuthorizeDIResolver.Config = Config;
            CrestronAuthorizeDIResolver.Log = Log;
        }

        public static ICacheService Cache => CacheProvider.CacheService("StaticCacheConnectionString");

        /// <summary>host:port of the Redis server; CRESTRON_TEST_REDIS names a running one.</summary>
        public static string Redis => redis.Value;

        /// <summary>
        /// Development-storage connection string of the Azurite blob and queue server.
        /// CRESTRON_TEST_AZURITE names the azurite executable; otherwise the one installed by
        /// `npm install --prefix tests/Crestron.Tests/.azurite azurite@3.37.0`, else the one on PATH.
        /// </summary>
        public static string Storage => storage.Value;

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>Runs a shell command until this process is gone; returns once the port answers.</summary>
        private static void StartServer(string command, int port)
        {
            // A shell watches this process and stops the server once it is gone.
            var self = Process.GetCurrentProcess().Id;
            Process.Start(new ProcessStartInfo("/bin/sh", "-c \"" + command + " >/dev/null 2>&1 & r=$!; while kill -0 " + self + " 2>/dev/null; do sleep 1; done; kill $r\"")
            {
                UseShellExecute = false,
                CreateNoWindow = true
            });
            for (int i = 0; i < 400; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port)) return;
                }
                catch (SocketException) { Thread.Sleep(50); }
            }
            throw new InvalidOperationException(command + " did not start on port " + port);
        }

        private static string StartRedis()
        {
            var given = Environment.GetEnvironmentVariable("CRESTRON_TEST_REDIS");
            if (!string.IsNullOrEmpty(given)) return given;

            int port = FreePort();
            var dir = Path.Combine(Path.GetTempPath(), "crestron-redis-" + port);
            Directory.CreateDirectory(dir);
            StartServer("redis-server --port " + port + " --bind 127.0.0.1 --save '' --appendonly no --dir '" + dir + "'", port);
            return "127.0.0.1:" + port;
        }

        private static string StartAzurite()
        {
            var azurite = Environment.GetEnvironmentVariable("CRESTRON_TEST_AZURITE");
            for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); string.IsNullOrEmpty(azurite) && dir != null; dir = dir.Parent)
            {
                var candidate = Path.Combine(dir.FullName, ".azurite", "node_modules", ".bin", "azurite");
                if (File.Exists(candidate)) azurite = candidate;
            }
            foreach (var dir in (Environment.GetEnvironmentVariable("PATH") ?? "").Split(':'))
                if (string.IsNullOrEmpty(azurite) && dir.Length > 0 && File.Exists(Path.Combine(dir, "azurite"))) azurite = Path.Combine(dir, "azurite");
            if (string.IsNullOrEmpty(azurite))
                throw new InvalidOperationException("azurite is not installed: npm install --prefix tests/Crestron.Tests/.azurite azurite@3.37.0");

            int blob = FreePort(), queue = FreePort(), table = FreePort();
            var dataDir = Path.Combine(Path.GetTempPath(), "crestron-azurite-" + blob);
            Directory.CreateDirectory(dataDir);
            StartServer("'" + azurite + "' --silent --skipApiVersionCheck --location '" + dataDir + "' --blobHost 127.0.0.1 --blobPort " + blob
                + " --queueHost 127.0.0.1 --queuePort " + queue + " --tableHost 127.0.0.1 --tablePort " + table, queue);
            StartServer("true", blob);
            return "DefaultEndpointsProtocol=http;AccountName=devstoreaccount1;AccountKey=Eby8vdM02xNOcqFlqUwJPLlmEtlCDXJ1OUzFT50uSRZ6IFsuFq2UVErCz4I6tq/K1SZFPTOtr/KBHBeksoGMGw==;"
                + "BlobEndpoint=http://127.0.0.1:" + blob + "/devstoreaccount1;QueueEndpoint=http://127.0.0.1:" + queue + "/devstoreaccount1;";
        }
    }
}
