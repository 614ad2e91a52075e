/*
 * Immutable event data for a capability response: product name, version, a 64-bit capability value
 * and an opaque caller object.
 */
using System;

namespace Crestron.Net.Socket
{
    public class CapabilityResponseEventArgs : EventArgs
    {
        public string ProductName
        {
            get { return m_strProductName; }
        }

        public string Version
        {
            get { return m_strVer; }
        }

        public ulong Capability
        {
            get { return m_iCapability; }
        }

        public object CustParam
        {
            get { return m_objCustParam; }
        }
        /// <summary>
        /// The empty-string defaults are always overwritten by the constructor, so a null argument
        /// still yields a null property.
        /// </summary>
        private string m_strProductName = "";
        private string m_strVer = "";
        private ulong m_iCapability;
        private object m_objCustParam;

        public CapabilityResponseEventArgs(string prodName, string ver, ulong capability, object custObj)
        {
            m_strProductName = prodName;
            m_strVer = ver;
            m_iCapability = capability;
            m_objCustParam = custObj;
        }
    }
}
