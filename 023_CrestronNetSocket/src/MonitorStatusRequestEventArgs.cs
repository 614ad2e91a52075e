/*
 * Event data that pairs an integer status, which handlers may overwrite, with a read-only object
 * supplied at construction.
 */
using System;

namespace Crestron.Net.Socket
{
	public class MonitorStatusRequestEventArgs : EventArgs
	{
		private int m_status;
		private object m_custObj;

		public int Status { get { return m_status; } set { m_status = value; } }
		public object CustObj { get { return m_custObj; } }

		public MonitorStatusRequestEventArgs(int s, object custObj)
		{
			m_status = s;
			m_custObj = custObj;
		}
	}
}
