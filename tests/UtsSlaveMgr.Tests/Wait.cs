using System;
using System.Collections.Concurrent;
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
        /// True when nothing listens on this port. It binds rather than connects: UtsSlaveMgr takes
        /// any connection on 49302 for the firmware's, so a connecting probe breaks the run that
        /// holds the port.
        /// </summary>
        public static bool PortFree(int port)
        {
            TcpListener probe = new TcpListener(IPAddress.Any, port);
            try { probe.Start(); return true; }
            catch (SocketException) { return false; }
            finally { probe.Stop(); }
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
