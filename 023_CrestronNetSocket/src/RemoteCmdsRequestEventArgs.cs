/*
 * Event data for a remote commands request that carries only a caller-supplied object. The object
 * is set in the constructor and can be read but not replaced afterwards.
 */
using Crestron.Net.Utils;
using System;

namespace Crestron.Net.Socket
{
    /// <summary>
    /// Request event regarding available RemoteCmds for specified device.
    /// </summary>
    public class RemoteCmdsRequestEventArgs : EventArgs
    {
        private object m_custObj;


        #region Properties
        public object CustObj
        {
            get { return m_custObj; }
        }
        #endregion


        #region Constructors

        public RemoteCmdsRequestEventArgs(object custObj)
        {
            m_custObj = custObj;
        }
        #endregion

    }
}
