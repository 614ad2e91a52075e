/*
 * Event data carrying a remote display point device name, its list of display output names and a
 * caller object, all fixed at construction and exposed read-only.
 */
using System.Collections.Generic;
using System;

namespace Crestron.Net.Socket
{
    /// <summary>
    /// Response event regarding the DisplayPoints (Displays+Sources) of the remote device.
    /// </summary>
    public class RemoteDisplaysResponseEventArgs : EventArgs
    {
        private List<string> m_strDisplayOutputList;
        private string m_strRemoteDPDeviceName;
        private object m_objCustParam;

        #region Properties

        public string RemoteDPDeviceName
        {
            get
            {
                return m_strRemoteDPDeviceName;
            }
        }
        public List<string> DisplayOutputList
        {
            get
            {
                return m_strDisplayOutputList;
            }
        }

        public object CustParam
        {
            get { return m_objCustParam; }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// The list reference is stored as given, not copied, so it stays shared with whoever built
        /// it, and a null list stays null.
        /// </summary>
        public RemoteDisplaysResponseEventArgs(string strDPDeviceName, List<string> strDisplaylist, object  custObj)
        {
            this.m_strRemoteDPDeviceName = strDPDeviceName;
            this.m_strDisplayOutputList = strDisplaylist;
            this.m_objCustParam = custObj;
        }
        #endregion

    }
}
