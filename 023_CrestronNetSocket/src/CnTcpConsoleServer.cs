/*
 * A TCP console server that listens on a fixed default port unless given another. It removes
 * clients from its list either by socket object or by host address, and each removal raises
 * Disconnected.
 */
using System;

using Crestron.Net.Utils;

namespace Crestron.Net.Socket
{
    public class CnTcpConsoleServer : CnTcpServer<CnTcpServerSocket>
    {
        public CnTcpConsoleServer()
        {
        }

        public void Initialize()
        {
            // Forwards to Initialize(int), so both overloads end in base.Initialize.
            Initialize(41795);
        }

        public void Initialize(int iPort)
        {
            base.Initialize(iPort);
        }

        /// <summary>
        /// A target that is not a CnTcpServerSocket becomes null before removal; any error is
        /// traced.
        /// </summary>
        public void Dispose(object target)
        {
            try
            {
                CnTcpServerSocket t = target as CnTcpServerSocket;
                UpdateSocketList(t, false);
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError
                (
                    "Failed to dispose console client, err={0}",
                    ex.Message.ToString()
                );
            }

        }

        /// <summary>
        /// Removes the first client whose host string matches, whatever its port.
        /// </summary>
        public void Dispose(string strIPAddr)
        {
            try
            {
                CnTcpServerSocket socket = GetSocket(strIPAddr);

                UpdateSocketList(socket, false);
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError
                (
                    "Failed to dispose console client, err={0}",
                    ex.Message.ToString()
                );
            }

        }
    }
}
