using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace UtsSlaveMgr.Tests
{
    internal static class Wait
    {
        public static bool Until(Func<bool> cond, int ms = 10000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            while (DateTime.Now < end)
            {
                if (cond()) return true;
                Thread.Sleep(20);
            }
            return cond();
        }

        public static T Take<T>(BlockingCollection<T> q, Func<T, bool> match, int ms = 10000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            T item;
            while (q.TryTake(out item, Math.Max(0, (int)(end - DateTime.Now).TotalMilliseconds)))
            {
                if (match(item)) return item;
            }
            throw new TimeoutException("no matching item");
        }

        /// <summary>
        /// Retries an action (such as connecting to a slave that is still starting) for a while.
        /// </summary>
        public static T Retry<T>(Func<T> action, int ms = 10000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            while (true)
            {
                try { return action(); }
                catch (Exception) when (DateTime.Now < end) { Thread.Sleep(200); }
            }
        }

        /// <summary>
        /// True when nothing listens on this port. Where the kernel lists its sockets this asks it
        /// and connects to nothing: UtsSlaveMgr takes any connection on 49302 for the firmware's,
        /// and probes from a run waiting for the port break the run that holds it.
        /// </summary>
        public static bool PortFree(int port)
        {
            string[] tables = { "/proc/net/tcp", "/proc/net/tcp6" };
            if (File.Exists(tables[0]))
            {
                // Columns: sl, local address:port (hex), remote, state (0A is LISTEN), ...
                return !tables.Where(File.Exists).SelectMany(File.ReadLines)
                    .Select(l => l.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                    .Any(f => f.Length > 3 && f[1].EndsWith(":" + port.ToString("X4")) && f[3] == "0A");
            }
            try { using (new TcpClient("127.0.0.1", port)) return false; }
            catch (SocketException) { return true; }
        }

        public static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }
    }
}
