using System;

namespace Crestron.Net.Utils.SystemInput
{
    /// <summary>
    /// Unknown is -1 and the rest run from 0 in order. HIDMgr ignores any type it does not list.
    /// </summary>
    public enum MouseMsgType
    {
        Unknown = -1,

        LButton,

        RButton,

        MButtonMove,

        MouseMove
    }

    public enum MouseBtnState
    {
        /// <summary>
        /// Released is 0, so an unset MouseBtnState field starts as Released.
        /// </summary>
        Pressed = 1,

        Released = 0
    }

    /// <summary>
    /// One remote mouse message. X and Y can be changed after construction; type, state, Absolute
    /// and CustObj are fixed.
    /// </summary>
    public class MouseEventArgs : EventArgs
    {
        private int m_iX;
        private int m_iY;
        private MouseBtnState m_btnState;
        private MouseMsgType m_msgType;
        private bool m_bAbsolute;
        private Object m_custObj;

        public int X
        {
            get
            {
                return m_iX;
            }
            set
            {
                m_iX = value;
            }
        }

        public int Y
        {
            get
            {
                return m_iY;
            }
            set
            {
                m_iY = value;
            }
        }

        public MouseBtnState ButtonState
        {
            get { return m_btnState; }
        }

        public MouseMsgType MsgType
        {
            get { return m_msgType; }
        }

        public bool Absolute
        {
            get { return m_bAbsolute; }
        }

        public Object CustObj
        {
            get { return m_custObj; }
        }

        public MouseEventArgs(int x, int y, MouseMsgType type, MouseBtnState state, bool bAbsolute, Object custObj)
        {
            m_iX = x;
            m_iY = y;
            m_msgType = type;
            m_btnState = state;
            m_bAbsolute = bAbsolute;
            m_custObj = custObj;
        }
    }
}
