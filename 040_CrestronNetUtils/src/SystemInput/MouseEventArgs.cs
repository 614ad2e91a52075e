/*
 * Carries one mouse event's position, message type, button state and absolute flag. All values are
 * set once in the constructor and exposed through getter-only properties.
 */
using System;

namespace Crestron.Net.Utils.SystemInput
{
  public class MouseEventArgs : EventArgs
  {
    private int m_iX;
    private int m_iY;
    private MouseBtnState m_btnState;
    private MouseMsgType m_msgType;
    private bool m_bAbsolute;

    public int X
    {
      get { return m_iX; }
    }
    public int Y
    {
      get { return m_iY; }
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

    public MouseEventArgs(int x, int y, MouseMsgType type, MouseBtnState state, bool bAbsolute)
    {
      m_iX = x;
      m_iY = y;
      m_msgType = type;
      m_btnState = state;
      m_bAbsolute = bAbsolute;
    }
  }
}
