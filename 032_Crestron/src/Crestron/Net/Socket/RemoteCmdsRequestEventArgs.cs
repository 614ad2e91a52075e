/*
 * Event data for a remote-commands request, holding one opaque object given at construction.
 */
using System;

namespace Crestron.Net.Socket
{
    public class RemoteCmdsRequestEventArgs : EventArgs
    {
        private object m_custObj;

        public object CustObj
        {
            get { return m_custObj; }
        }

        public RemoteCmdsRequestEventArgs(object custObj)
        {
            m_custObj = custObj;
        }
    }
}
