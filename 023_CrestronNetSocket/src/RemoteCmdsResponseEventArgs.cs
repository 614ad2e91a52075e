/*
 * Event data that returns a list of command strings with a caller object, both fixed at
 * construction.
 */
using System.Collections.Generic;
using System;

namespace Crestron.Net.Socket
{
    /// <summary>
    /// Response event to the RemoteCmds of the specified device.
    /// </summary>
    public class RemoteCmdsResponseEventArgs : EventArgs
    {
        private List<string> m_cmdList;
        private object m_custObj;

        #region Properties
        public List<string> CmdList
        {
            get
            {
                return m_cmdList;
            }
        }

        public object CustObj
        {
            get { return m_custObj; }
        }
        #endregion

        /// <summary>
        /// The list arrives by ref, but only its reference is stored, not copied, so later changes
        /// to the caller's list show through CmdList.
        /// </summary>
        public RemoteCmdsResponseEventArgs(ref List<string> cmdList, object custObj)
        {
            this.m_cmdList = cmdList;
            m_custObj = custObj;
        }

    }
}
