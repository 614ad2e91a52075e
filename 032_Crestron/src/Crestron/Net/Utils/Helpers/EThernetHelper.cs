/*
 * Wraps endpoint parsing and DNS lookups so that each failure is logged and replaced by a fallback
 * value instead of an exception. The endpoint and local host name helpers fall back to an empty
 * string. The IPv4 byte lookup and the reverse lookup fall back to null. No state is shared
 * between the methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net; 

namespace Crestron.Net.Utils.Helpers
{
    public static class EThernetHelper
    {
        public static string ExtractEndPointIPAddress(System.Net.EndPoint ep)
        {
            try
            {
                string strEndPoint = ep.ToString();
                int iPos = strEndPoint.IndexOf(':');
                if (strEndPoint != null && iPos != 0)
                {
                    return strEndPoint.Remove(iPos, strEndPoint.Length - iPos);
                }
            }
            catch (Exception e)
            {
                DbgTrace.TraceError("Failed to extrace endpoint ip address, err={0}", e.Message.ToString());
            }
            return "";
        }

        public static string GetHostName()
        {
            try
            {
                return Dns.GetHostName();
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Failed to retrieve local host name, err={0}", ex.Message.ToString());
            }
            return "";
        }

        public static byte[] GetIpAddress(string hostName)
        {
            try
            {
                IPHostEntry ipadds = Dns.GetHostEntry(hostName);
                // Only the first InterNetwork (IPv4) address in list order is returned; if none is
                // IPv4 the method falls through to null.
                foreach (IPAddress addr in ipadds.AddressList)
                {
                    if (addr.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                    {
                        return addr.GetAddressBytes();
                    }
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Failed to retrieve ip address from local host name, err={0}", ex.Message.ToString());
            }
            return null;
        }

        public static string GetHostName(string ipAddress)
        {
            try
            {
                // Null or empty input returns null without a DNS query.
                if (string.IsNullOrEmpty(ipAddress))
                {
                    return null;
                }
                // Reverse-resolves the address text; an unparsable address or a failed lookup is
                // caught and gives null.
                string hostName = System.Net.Dns.GetHostByAddress(ipAddress).HostName;
                return hostName;
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Failed to retrieve ip address from local host name, err={0}", ex.Message.ToString());
            }
            return null;
        }
    }
}
