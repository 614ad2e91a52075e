using System;
using System.Linq;

//warning 1591 is XML documentation warning - ignoring for now.
#pragma warning disable 1570, 1591

namespace Crestron.Net.Socket {
    #region Event Structure Definition for Remote Displays Request
    /// <summary>
    /// The event args for receiving remote displays request from the remote control system.
    /// </summary>
    public class RemoteDisplaysRequestEventArgs : System.EventArgs
    {
        /// <summary>
        /// Both fields are assigned only in the constructor, and the object is read-only
        /// afterwards.
        /// </summary>
        object m_custObj;

        /// <summary>
        /// The virtual display connection slot name of remote control system.
        /// </summary>
        public string DPDeviceName { get { return m_strDPDeviceName; } }

        /// <summary>
        /// The custom parameter for this event.
        /// </summary>
        public object CustObj { get { return m_custObj; } }

        /// <summary>
        /// The constructor always replaces this "" default, so DPDeviceName is null when strDP is
        /// null.
        /// </summary>
        string m_strDPDeviceName = "";

        /// <summary>
        /// Constructor for remote displays request.
        /// </summary>
        /// <param name="strDP">The remote virtual display name.</param>
        /// <param name="custObj">The custom parameter.</param>
        public RemoteDisplaysRequestEventArgs(string strDP, object custObj)
        {
            m_strDPDeviceName = strDP;
            m_custObj = custObj;
        }
    }
    #endregion
}
