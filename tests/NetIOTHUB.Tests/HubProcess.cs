using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Newtonsoft.Json.Linq;
using UtsSlaveMgr.Tests;

namespace Hydrogen.TestHosts
{
    /// <summary>
    /// stubs/LocalHub started as the README says (a free port for each of its services), read
    /// through the lines it prints and driven through its input.
    /// </summary>
    public sealed class HubProcess : IDisposable
    {
        readonly Process _p;
        readonly BlockingCollection<JObject> _answers = new BlockingCollection<JObject>();

        public HubProcess(string base64Key)
        {
            string bin = AppContext.BaseDirectory.TrimEnd('/', '\\');
            string config = Path.GetFileName(Path.GetDirectoryName(bin));
            string exe = Path.GetFullPath(Path.Combine(bin, "../../../../../stubs/LocalHub/bin", config, "net48/LocalHub.exe"));
            _p = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + Wait.FreePort() + " " + Wait.FreePort() + " " + base64Key)
            {
                UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true
            });
            new Thread(ReadLoop) { IsBackground = true }.Start();
            Url = (string)Take(_answers, 30000)["fcs"];
        }

        public string Url { get; }
        public string ConnectedDeviceId { get; private set; }
        public ManualResetEventSlim Connected { get; } = new ManualResetEventSlim();
        public BlockingCollection<JObject> Events { get; } = new BlockingCollection<JObject>();
        public string LastBody { get; private set; }
        public string LastPath { get; private set; }

        static JObject Take(BlockingCollection<JObject> q, int ms)
        {
            if (!q.TryTake(out var m, ms)) throw new TimeoutException("LocalHub did not answer");
            return m;
        }

        // JSON keeps line breaks only between its tokens
        static string OneLine(string json) => json?.Replace("\r", "").Replace("\n", "");

        void ReadLoop()
        {
            string line;
            while ((line = _p.StandardOutput.ReadLine()) != null)
            {
                JObject msg = JObject.Parse(line);
                switch ((string)msg["op"])
                {
                    case "connected": ConnectedDeviceId = (string)msg["deviceId"]; Connected.Set(); break;
                    case "event": Events.Add(msg); break;
                    case "register": LastBody = (string)msg["body"]; LastPath = (string)msg["path"]; break;
                    default: _answers.Add(msg); break;
                }
            }
        }

        /// <summary>The first-contact service's answer from now on; null answers HTTP 500.</summary>
        public void Answer(string registration)
        {
            _p.StandardInput.WriteLine("fcs " + OneLine(registration));
            Take(_answers, 10000);
        }

        /// <summary>Calls a direct method; returns (status, payload).</summary>
        public Tuple<int, string> Invoke(string method, string payload)
        {
            _p.StandardInput.WriteLine(method + " " + OneLine(payload));
            JObject r = Take(_answers, 15000);
            return Tuple.Create((int)r["status"], (string)r["payload"]);
        }

        /// <summary>Events received within the wait whose SType property matches.</summary>
        public List<JObject> Collect(string stype, int count, int timeoutMs)
        {
            var list = new List<JObject>();
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (list.Count < count)
            {
                int left = (int)(end - DateTime.UtcNow).TotalMilliseconds;
                if (left <= 0 || !Events.TryTake(out var e, left)) break;
                if ((string)e["properties"]?["SType"] == stype) list.Add(e);
            }
            return list;
        }

        public void Dispose()
        {
            try { _p.StandardInput.Close(); } catch (IOException) { }
            if (!_p.WaitForExit(10000)) _p.Kill();
        }
    }
}
