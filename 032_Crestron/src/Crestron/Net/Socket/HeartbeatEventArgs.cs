/*
 * Event data carrying one HeartbeatEventType, fixed at construction.
 */
using System;

namespace Crestron.Net.Socket
{
    public class HeartbeatEventArgs : EventArgs
    {
        private HeartbeatEventType m_type;

        public HeartbeatEventType Type
        {
            get { return m_type; }
        }

        public HeartbeatEventArgs(HeartbeatEventType type)
        {
            m_type = type;
        }
    }
}
