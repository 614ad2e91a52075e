/*
 * Event data holding a display point device name and a caller object, both set once in the
 * constructor and exposed read-only.
 */
using System;

namespace Crestron.Net.Socket
{
    /// <summary>
    /// Request event to the DisplayPoints (Displays+Sources) of the specified isRemote device.
    /// </summary>
    public class RemoteDisplaysRequestEventArgs : EventArgs
    {
        private object m_custObj = null;

        #region Properties
        public string DPDeviceName
        {
            get
            {
                return m_strDPDeviceName;
            }
        }

        public object CustObj
        {
            get
            {
                return m_custObj;
            }
        }

        #endregion

        
        /// <summary>
        /// Starts empty, but the only constructor always overwrites it, so passing a null strDP
        /// makes DPDeviceName null.
        /// </summary>
        string m_strDPDeviceName = "";

        #region Constructors
        public RemoteDisplaysRequestEventArgs(string strDP, object custObj)
        {
            m_strDPDeviceName = strDP;
            m_custObj = custObj;
        }
        #endregion

    }
}
