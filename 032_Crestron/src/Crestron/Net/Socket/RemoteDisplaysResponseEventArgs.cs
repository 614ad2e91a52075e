using System;
using System.Collections.Generic;
using System.Timers;
using System.Threading;
using Crestron.Net.Utils;
using Crestron.Net.Utils.SystemInput;


namespace Crestron.Net.Socket
{
    /// <summary>
    /// The display list is stored by reference, so subscribers see the caller's list and any later
    /// changes to it.
    /// </summary>
    public class RemoteDisplaysResponseEventArgs : EventArgs
    {
        List<string>    m_strDisplayOutputList;
        string m_strRemoteDPDeviceName;
        object m_objCustParam;

        public string RemoteDPDeviceName { get { return m_strRemoteDPDeviceName; } }
        public List<string> DisplayOutputList { get { return m_strDisplayOutputList; } }
        public object CustParam { get { return m_objCustParam; } }

        public RemoteDisplaysResponseEventArgs(string strDPDeviceName, List<string> strDisplaylist, object custObj): base()
        {
            m_strRemoteDPDeviceName = strDPDeviceName;
            m_strDisplayOutputList = strDisplaylist;
            m_objCustParam = custObj;
        }
    }
}
