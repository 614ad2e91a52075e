/*
 * Runs a console TCP server over CnTcpServerSocket clients and uses port 41795 when no port is
 * given. A client is dropped from the server's socket list either by its socket object or by
 * looking it up from an IP address. Any failure is traced instead of thrown.
 */
using System;
using Crestron.Net.Utils;
using Crestron.Net.Utils.Socket;

namespace Crestron.Net.Socket
{
    public class CnTcpConsoleServer : CnTcpServer<CnTcpServerSocket>
    {
        public new void Initialize()
        {
            base.Initialize(41795);
        }

        public new void Initialize(int iPort)
        {
            base.Initialize(iPort);
        }

        public void Dispose(object target)
        {
            try
            {
                CnTcpServerSocket client = target as CnTcpServerSocket;

                UpdateSocketList(client, false);
            }
            catch (Exception e)
            {
                DbgTrace.TraceError("Failed to dispose console client, err={0}", e.Message.ToString());
            }
        }

        /// <summary>
        /// The socket is found from its IP address string through GetSocket before it is passed to
        /// UpdateSocketList.
        /// </summary>
        public void Dispose(string strIPAddr)
        {
            try
            {
                CnTcpServerSocket client = GetSocket(strIPAddr);
                UpdateSocketList(client, false);
            }
            catch (Exception e)
            {
                DbgTrace.TraceError("Failed to dispose console client, err={0}", e.Message.ToString());
            }
        }
    }
}
