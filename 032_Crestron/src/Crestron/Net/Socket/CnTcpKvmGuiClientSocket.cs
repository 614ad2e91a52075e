/*
 * Event argument carriers for remote command feedback and for language requests and responses.
 * Each is filled only through its constructor and exposes read-only properties, plus an untyped
 * object the sender supplies for its own context.
 */
using System;
using System.Collections.Generic;
using Crestron.Net.Utils;
using Crestron.Net.Utils.Socket;

namespace Crestron.Net.Socket
{
    public class RemoteCmdFeedbackEventArgs : EventArgs
    {
        public RemoteCmdFeedbackEventArgs(short type, string cmd, short feedback, object custObj)
        {
            m_strCmd = cmd;
            m_cmdType = type;
            m_cmdFeedback = feedback;
            m_custObj = custObj;
        }

        public string Cmd { get { return m_strCmd; } }
        public short CmdType { get { return m_cmdType; } }
        public short CmdFeedback { get { return m_cmdFeedback; } }
        public object CustObj { get { return m_custObj; } }

        short m_cmdType;
        short m_cmdFeedback;
        /// <summary>
        /// The constructor always overwrites the empty-string initializers, so a null argument
        /// gives a null property.
        /// </summary>
        string m_strCmd = "";
        object m_custObj = null;
    }

    public class LanguagesRequestEventArgs : EventArgs
    {
        public LanguagesRequestEventArgs(string strLang, object custObj)
        {
            m_strCurLanguage = strLang;
            m_custObj = custObj;
        }

        public string CurLanguage { get { return m_strCurLanguage; } }
        public object CustObj { get { return m_custObj; } }

        string m_strCurLanguage = "";
        object m_custObj = null;
    }

    /// <summary>
    /// Unlike the other two classes, this one exposes the caller object as CustParam rather than
    /// CustObj.
    /// </summary>
    public class LanguagesResponseEventArgs : EventArgs
    {
        public LanguagesResponseEventArgs(string strCurLanguage, List<string> strLanguagelist, object custObj)
        {
            m_strCurLanguage = strCurLanguage;
            // The list is stored by reference, not copied, so later changes by the caller show
            // through LanguageList.
            m_strLanguageList = strLanguagelist;
            m_objCustParam = custObj;
        }

        public string CurLanguage { get { return m_strCurLanguage; } }
        public List<string> LanguageList { get { return m_strLanguageList; } }
        public object CustParam { get { return m_objCustParam; } }

        List<string> m_strLanguageList;
        string m_strCurLanguage;
        object m_objCustParam=null;
    }
}
