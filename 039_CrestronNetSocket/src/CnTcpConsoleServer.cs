/*
 * Runs a TCP server of CnTcpServerSocket clients on the TcpPort.Console port unless another port
 * is given. Its Dispose overloads only drop one client from the list, found by object or by
 * address, and leave the listener running.
 */
using System;
using System.Diagnostics;

namespace Crestron.Net.Socket
{
	public class CnTcpConsoleServer : CnTcpServer<CnTcpServerSocket>
	{
		public void Initialize()
		{
			base.Initialize((int)TcpPort.Console);
		}
		//====================================================
		public void Initialize(int iPort)
		{
			base.Initialize(iPort);
		}
		//====================================================
		public void Dispose(object target)
		{
			try
			{
				// A target that is not a CnTcpServerSocket becomes null here; any failure is
				// logged, not thrown.
				CnTcpServerSocket cnSocket = target as CnTcpServerSocket;
				UpdateSocketList(cnSocket, false);
			}
			catch (Exception ex)
			{
                CnsDbg.TraceAlways(TraceEventType.Error, "Failed to dispose console client, err={0}", ex.Message.ToString());
			}
		}
		//================================================================================
		public void Dispose(string strIPAddr)
		{
			try
			{
				CnTcpServerSocket cnSocket = GetSocket(strIPAddr);
				UpdateSocketList(cnSocket, false);
			}
			catch (Exception ex)
			{
                CnsDbg.TraceAlways(TraceEventType.Error, "Failed to dispose console client, err={0}", ex.Message.ToString());
			}
		}
	}
}
