using System;
using System.Collections.Generic;
using System.Threading;
using Crestron.Net.Utils.Win32.SysInput.HID;

namespace Crestron.Net.Utils.SystemInput
{
    /// <summary>
    /// One remote key message: a HID key code, the HID modifier bits, and whether the key is down.
    /// </summary>
    public class KeyboardEventArgs : EventArgs
    {
        private ushort m_hidKeyCode;
        private ushort m_mod;
        private bool m_bPressed;
        private Object m_custObj;

        public ushort KeyCode
        {
            get { return m_hidKeyCode; }
            set { m_hidKeyCode = value; }
        }

        public ushort Mod
        {
            get { return m_mod; }
            set { m_mod = value; }
        }

        public bool Pressed
        {
            get { return m_bPressed; }
        }

        public Object CustObj
        {
            get { return m_custObj; }
        }

        public KeyboardEventArgs(ushort hidKeyCode, ushort mod, bool bPressed, Object custObj)
        {
            m_hidKeyCode = hidKeyCode;
            m_mod = mod;
            m_bPressed = bPressed;
            m_custObj = custObj;
        }
    }

    /// <summary>
    /// Turns remote mouse and keyboard messages into local mouse, touch or key input. A held button
    /// or key is released by a one second timer unless a further message restarts it, so a lost
    /// release message cannot leave it stuck down.
    /// </summary>
    public class HIDMgr : IDisposable
    {
        #region Variable

        public static int ms_iNormalizeFactor = 0xFFFF;//sync with xpc

        private MouseBtnState m_lbtnState;
        private MouseBtnState m_rbtnState;
        private SysInputMouse m_sysInputMouse;
        private System.Timers.Timer m_lbtnTimer;
        private System.Timers.Timer m_rbtnTimer;

        //variables for keyboard emulation
        private ushort m_vkPressed;
        private SysInputKeyboard m_sysInputKeyboard;
        private System.Timers.Timer m_keyboardTimer;
        private ushort m_keyMod;

        //object to sync between threads to ensure proper mouse functionality
        private readonly object m_objSyncMouse = new object();
        private readonly object m_objSyncKeyboard = new object();

        private bool m_TouchEnable;
        private bool m_NarratorEnable;

        public bool TouchEnable
        {
            get { return m_TouchEnable; }
            set 
            {
                OperatingSystem os = Environment.OSVersion;
                // Accepts version 6.2 and above. Example: 6.1 is rejected, while 6.2, 6.3 and 10.0
                // pass. The flag keeps its old value when rejected.
                if ((os.Version.Major >= 6 && os.Version.Minor >= 2) || os.Version.Major > 6)
                {
                    DbgTrace.TraceAlways("Set Touch Enable to " + value.ToString());

                    m_TouchEnable = value;
                    if (value)
                    {
                        TouchEvent.Initialize(true);
                    }
                    else
                    {
                        TouchEvent.Initialize(false);
                    }
                }
                else
                {
                    DbgTrace.TraceAlways("Unable to set touch because OS version is below 10. ");
                }
            }
        }

        public bool NarratorEnable
        {
            get { return m_NarratorEnable; }
            set { m_NarratorEnable = value; }
        }
        #endregion

        /// <summary>
        /// Stays -1 until the first left button message; only left button messages update these.
        /// </summary>
        private int lastX = -1;
        private int lastY = -1;
        private bool lastAbsolute = false;

        public int LastX
        {
            get { return lastX; }
            set { lastX = value; }
        }

        public int LastY
        {
            get { return lastY; }
            set { lastY = value; }
        }

        public bool LastAbsolute
        {
            get { return lastAbsolute; }
            set { lastAbsolute = value; }
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Timers are stopped before the input objects are disposed, so they do not start new
        /// releases against those objects.
        /// </summary>
        protected virtual void Dispose(bool bDisposing)
        {
            try
            {
                if (bDisposing)
                {
                    if (m_lbtnTimer != null)
                    {
                        m_lbtnTimer.Stop();
                        m_lbtnTimer.Close();
                    }

                    if (m_rbtnTimer != null)
                    {
                        m_rbtnTimer.Stop();
                        m_rbtnTimer.Close();
                    }

                    if (m_keyboardTimer != null)
                    {
                        m_keyboardTimer.Stop();
                        m_keyboardTimer.Close();
                    }

                    if (m_sysInputMouse != null)
                    {
                        m_sysInputMouse.Dispose();
                        m_sysInputMouse = null;
                    }

                    if (m_sysInputKeyboard != null)
                    {
                        m_sysInputKeyboard.Dispose();
                        m_sysInputKeyboard = null;
                    }
                }
            }
            catch (Exception e)
            {
                DbgTrace.TraceLocal("Failed to dispose remote mk mgr, err={0}", e.Message.ToString());
            }
        }

        #endregion

        /// <summary>
        /// Must be called before any event is handled. Until then, the input objects and timers are
        /// null.
        /// </summary>
        public void Initialize()
        {
            m_sysInputMouse = new SysInputMouse();
            m_sysInputMouse.Initialize();

            m_sysInputKeyboard = new SysInputKeyboard();
            m_sysInputKeyboard.Initialize();

            InitializeTimers();
        }

        private void InitializeTimers()
        {
            // One second timeout. AutoReset is on, but each handler stops its timer first, so
            // every Start gives at most one release.
            m_lbtnTimer = new System.Timers.Timer(1000);
            m_lbtnTimer.AutoReset = true;
            m_lbtnTimer.Elapsed += new System.Timers.ElapsedEventHandler(OnLBtnTimer);

            m_rbtnTimer = new System.Timers.Timer(1000);
            m_rbtnTimer.AutoReset = true;
            m_rbtnTimer.Elapsed += new System.Timers.ElapsedEventHandler(OnRBtnTimer);

            m_keyboardTimer = new System.Timers.Timer(1000);
            m_keyboardTimer.AutoReset = true;
            m_keyboardTimer.Elapsed += new System.Timers.ElapsedEventHandler(OnKeyboardTimer);
        }

        /// <summary>
        /// A press while already pressed releases at the current cursor, then presses at the new
        /// point, so the target sees up then down rather than two downs. A release injects an up
        /// only while the button is still recorded as pressed, so a release arriving after the
        /// timeout adds no second up.
        /// </summary>
        private void OnMouseBtnStateChanged(MouseEventArgs args, ref MouseBtnState curState, ref System.Timers.Timer timer)
        {
            try
            {
                lock (m_objSyncMouse)
                {
                    DbgTrace.TraceVerbose("OnMouseBtnStateChanged ,  args.X={0} ,args.Y={1}", args.X, args.Y);
                    if (args.ButtonState == MouseBtnState.Pressed)
                    {
                        if (curState == MouseBtnState.Pressed)
                        {
                            int iCursorX = System.Windows.Forms.Cursor.Position.X;
                            int iCursorY = System.Windows.Forms.Cursor.Position.Y;

                            if (args.MsgType == MouseMsgType.LButton)
                            {
                                InjectLButtonUP(iCursorX, iCursorY, false);
                                InjectLButtonDown(args.X, args.Y, args.Absolute);
                            }
                            else
                            {
                                InjectRButtonUP(iCursorX, iCursorY, false);
                                InjectRButtonDown(args.X, args.Y, args.Absolute);
                            }
                        }
                        else
                        {
                            if (args.MsgType == MouseMsgType.LButton)
                            {
                                InjectLButtonDown(args.X, args.Y, args.Absolute);
                            }
                            else
                            {
                                InjectRButtonDown(args.X, args.Y, args.Absolute);
                            }
                        }

                        // Stop then Start restarts the full one second countdown for this press.
                        timer.Stop();
                        timer.Start();
                    }
                    else
                    {
                        timer.Stop();
                        if (curState == MouseBtnState.Pressed)
                        {
                            if (args.MsgType == MouseMsgType.LButton)
                            {
                                InjectLButtonUP(args.X, args.Y, args.Absolute);
                            }
                            else
                            {
                                InjectRButtonUP(args.X, args.Y, args.Absolute);
                            }
                        }
                    }

                    // curState is a ref to the field, so the timer handler sees the new state
                    // under the same lock.
                    curState = args.ButtonState;
                }
            }
            catch (Exception e)
            {
                DbgTrace.TraceError("Failed to process mouse button state changed event, err={0}", e.Message.ToString());
            }
        }

        public void OnMouseEvent(Object arg1, MouseEventArgs arg2)
        {

            switch (arg2.MsgType)
            {
                case MouseMsgType.LButton:
                    {
                        LastY = arg2.Y;
                        LastX = arg2.X;
                        LastAbsolute = arg2.Absolute;
                        OnMouseBtnStateChanged(arg2, ref m_lbtnState, ref m_lbtnTimer);
                    }
                    break;
                case MouseMsgType.RButton:
                    {
                        OnMouseBtnStateChanged(arg2, ref m_rbtnState, ref m_rbtnTimer);
                    }
                    break;
                case MouseMsgType.MButtonMove:
                    {
                        InjectMButtonMove(arg2.Y);
                    }
                    break;
                case MouseMsgType.MouseMove:
                    {

                        // During a drag, each move restarts the left button timeout so the button
                        // is not released mid-drag. Moves do not extend the right button's
                        // timeout.
                        if (m_lbtnState == MouseBtnState.Pressed)
                        {
                            m_lbtnTimer.Stop();
                            m_lbtnTimer.Start();
                        }

                        InjectMouseMove(arg2.X, arg2.Y, arg2.Absolute);
                    }
                    break;
                default:
                    break;
            }


        }

        #region eventhandler
        private void OnLBtnTimer(Object sender, System.Timers.ElapsedEventArgs e)
        {
            OnMouseBtnTimer(ref m_lbtnTimer, ref m_lbtnState, true);
        }

        private void OnRBtnTimer(Object sender, System.Timers.ElapsedEventArgs e)
        {
            OnMouseBtnTimer(ref m_rbtnTimer, ref m_rbtnState, false);
        }
        #endregion
        /// <summary>
        /// Timeout release. The state becomes Released before the up is injected, so a late release
        /// message injects nothing more. The left button is released at the current cursor
        /// position. In touch mode, no touch up is sent when the cursor reads (0,0).
        /// </summary>
        private void OnMouseBtnTimer(ref System.Timers.Timer timer, ref MouseBtnState curState, bool bLBtn)
        {
            timer.Stop();

            try
            {
                lock (m_objSyncMouse)
                {
                    if (curState == MouseBtnState.Pressed)
                    {
                        curState = MouseBtnState.Released;

                        if (bLBtn)
                        {
                            if (TouchEnable)
                            {
                                int iCursorX = System.Windows.Forms.Cursor.Position.X;
                                int iCursorY = System.Windows.Forms.Cursor.Position.Y;
                                DbgTrace.TraceVerbose("InjectLButtonUP call by timer , iCursorX={0}, iCursorY={1} ", iCursorX, iCursorY);
                                if (iCursorX == 0 && iCursorY == 0)
                                {
                                    DbgTrace.TraceVerbose("InjectLButtonUP call by timer - But both value are 0 so not inserting touch up");
                                }
                                else if (NarratorEnable)
                                {
                                    m_sysInputMouse.InjectLButtonUP(0, 0, false);
                                }
                                else
                                {
                                    TouchEvent.TouchUp(iCursorX, iCursorY);
                                }
                            }
                            else
                            {
                                m_sysInputMouse.InjectLButtonUP(0, 0, false);
                            }
                        }
                        else
                        {
                            m_sysInputMouse.InjectRButtonUP(0, 0, false);
                        }
                    }
                }
            }

            catch (Exception e)
            {
                DbgTrace.TraceError("Failed to reset mouse state on timer, err={0}", e.Message.ToString());
            }
        }

        /// <summary>
        /// Touch mode sends a touch up at (iX, iY), or a mouse up when NarratorEnable is set.
        /// Without touch mode, a mouse up is sent. In touch mode, a cursor at (0,0) suppresses the
        /// event entirely.
        /// </summary>
        public virtual void InjectLButtonUP(int iX, int iY, bool bAbsolute)
        {
            if (TouchEnable)
            {
                int iCursorX = System.Windows.Forms.Cursor.Position.X;
                int iCursorY = System.Windows.Forms.Cursor.Position.Y;
                DbgTrace.TraceVerbose("InjectLButtonUP , iCursorX={0}, iCursorY={1} iX={2} iY={3} CursorHandle={4}", iCursorX, iCursorY, iX, iY, System.Windows.Forms.Cursor.Current.Handle.ToString());

                if (iCursorX == 0 && iCursorY == 0)
                {
                    DbgTrace.TraceVerbose("InjectLButtonUP - But both value are 0 so not inserting touch up");
                    return;
                }
                else if (NarratorEnable)
                {
                    m_sysInputMouse.InjectLButtonUP(iX, iY, bAbsolute);
                    DbgTrace.TraceVerbose("InjectLButtonUP - NarratorEnable inserting Mouse up");
                }
                else
                {
                    TouchEvent.SetTouchLocation(iX, iY);
                    TouchEvent.TouchUp(iX, iY);
                }
            }
            else
            {
                m_sysInputMouse.InjectLButtonUP(iX, iY, bAbsolute);
            }
        }

        public virtual void InjectLButtonDown(int iX, int iY, bool bAbsolute)
        {
            if (TouchEnable)
            {
                int iCursorX = System.Windows.Forms.Cursor.Position.X;
                int iCursorY = System.Windows.Forms.Cursor.Position.Y;
                DbgTrace.TraceVerbose("InjectLButtonDown , iCursorX={0}, iCursorY={1} iX={2} iY={3} CursorHandle={4}", iCursorX, iCursorY, iX, iY, System.Windows.Forms.Cursor.Current.Handle.ToString());

                if (iCursorX == 0 && iCursorY == 0)
                {
                    DbgTrace.TraceVerbose("InjectLButtonDown - But both value are 0 so not inserting touch Down");
                    return;
                }
                else if (NarratorEnable)
                {
                    m_sysInputMouse.InjectLButtonDown(iX, iY, bAbsolute);
                }
                else
                {
                    TouchEvent.SetTouchLocation(iX, iY);
                    TouchEvent.TouchDown(iX, iY);
                }
            }
            else
            {
                m_sysInputMouse.InjectLButtonDown(iX, iY, bAbsolute);
            }
        }

        /// <summary>
        /// In touch mode without NarratorEnable, a move only updates the touch location and sends
        /// no mouse move.
        /// </summary>
        public virtual void InjectMouseMove(int iX, int iY, bool bAbsolute)
        {
            if (TouchEnable)
            {
                int iCursorX = System.Windows.Forms.Cursor.Position.X;
                int iCursorY = System.Windows.Forms.Cursor.Position.Y;

                if (iCursorX == 0 && iCursorY == 0)
                {
                    DbgTrace.TraceVerbose("InjectMouseMove - But both value are 0 so not inserting mouse move");
                    return;
                }
                else if (NarratorEnable)
                {
                    m_sysInputMouse.InjectMouseMove(iX, iY, bAbsolute);
                }
                else
                {
                    TouchEvent.SetTouchLocation(iX, iY);
                }
            }
            else
            {
                m_sysInputMouse.InjectMouseMove(iX, iY, bAbsolute);
            }
        }

        #region For future Development
        /// <summary>
        /// Coordinates are ignored; the up is always sent as (0,0) with bAbsolute false, the same
        /// as the timer path.
        /// </summary>
        protected virtual void InjectRButtonUP(int iX, int iY, bool bAbsolute)
        {
            m_sysInputMouse.InjectRButtonUP(0, 0, false);
        }

        protected virtual void InjectRButtonDown(int iX, int iY, bool bAbsolute)
        {
            m_sysInputMouse.InjectRButtonDown(iX, iY, bAbsolute);
        }

        protected virtual void InjectMButtonMove(int iZ)
        {
            m_sysInputMouse.InjectMButtonMove(iZ);
        }
        #endregion

        /// <summary>
        /// mod is a bit mask of held modifiers. Modifier changes are injected from the difference
        /// with m_keyMod. When mod drops to 0 while modifiers are held, only the modifiers are
        /// released, and the key code in that message is not injected. The same applies when the
        /// modifier bits change.
        /// </summary>
        public void OnKeyStateChanged(ushort hidKeyCode, ushort mod, bool bPressed)
        {
            try
            {
                lock (m_objSyncKeyboard)
                {
                    if (mod == 0)
                    {
                        if (m_keyMod != 0)
                        {
                            InjectHidModKey(m_keyMod, false);
                            m_keyMod = 0;

                        }
                        else
                        {
                            InjectHidKey(hidKeyCode, bPressed);
                        }
                    }
                    else if (m_keyMod == mod)
                    {
                        // Same modifiers and key code 0 is a keep-alive that only restarts the
                        // timeout.
                        if (hidKeyCode != 0)
                        {
                            InjectHidKey(hidKeyCode, bPressed);
                        }
                        else
                        {
                            m_keyboardTimer.Stop();
                            m_keyboardTimer.Start();
                        }
                    }
                    else if (m_keyMod != mod)
                    {
                        // XOR gives the changed bits. Example: held 0x01, new 0x03 gives diff
                        // 0x02, and diff & mod is nonzero, so 0x02 is pressed. Held 0x03, new 0x01
                        // also gives diff 0x02, but diff & mod is 0, so 0x02 is released. If any
                        // changed bit is new, the whole diff is sent as a press.
                        ushort diff = (ushort)(m_keyMod ^ mod);
                        if ((diff & mod) != 0)
                        {
                            InjectHidModKey(diff, true);
                        }
                        else
                        {
                            InjectHidModKey(diff, false);
                        }

                        m_keyMod = mod;
                    }
                }
            }
            catch (Exception e)
            {
                DbgTrace.TraceError("Failed to process key state changed event, err={0}", e.Message.ToString());
            }
        }

        private void InjectHidModKey(ushort mod, bool bPressed)
        {
            if (mod != 0)
            {
                ushort wVk = HIDKeyMap.ConvertHidKeyModToWVK(mod);

                if (bPressed)
                {
                    InjectKeyDown(wVk);
                    // A modifier press starts the timeout and a modifier release stops it.
                    m_keyboardTimer.Stop();
                    m_keyboardTimer.Start();

                }
                else
                {
                    InjectKeyUp(wVk);
                    m_keyboardTimer.Stop();
                }
            }
        }

        private void InjectHidKey(ushort hidKeyCode, bool bPressed)
        {
            if (hidKeyCode != 0)
            {
                ushort wVk = HIDKeyMap.ConvertHidkeyCodeToWVK(hidKeyCode);
                InjectKey(wVk, bPressed);
            }
        }

        // So far just try to emulate the case where only one key can be pressed at a time
        // In the case where there is multi-key + modifier pressed, it is hard to control when
        // to release the modifier.  Leave it for future development.
        private void InjectKey(ushort wVk, bool bPressed)
        {

            // Only one key is held at a time. A new press releases the previous key first and
            // restarts the timeout.
            if (bPressed)
            {
                if (m_vkPressed != 0)
                {
                    InjectKeyUp(m_vkPressed);
                    InjectKeyDown(wVk);
                }
                else
                {
                    InjectKeyDown(wVk);
                }

                m_vkPressed = wVk;
                m_keyboardTimer.Stop();
                m_keyboardTimer.Start();
            }
            else
            {
                // A release lifts whichever key is held, not necessarily wVk.
                m_keyboardTimer.Stop();
                if (m_vkPressed != 0)
                {
                    InjectKeyUp(m_vkPressed);
                }

                m_vkPressed = 0;
                m_keyboardTimer.Stop();
            }
        }

        /// <summary>
        /// The timer is stopped before taking the lock. Under the lock, the held key is released,
        /// then every modifier whose bit is set in m_keyMod, using HidModMap to map each bit to a
        /// virtual key.
        /// </summary>
        private void OnKeyboardTimer(Object sender, System.Timers.ElapsedEventArgs e)
        {
            m_keyboardTimer.Stop();

            try
            {
                lock (m_objSyncKeyboard)
                {
                    DbgTrace.TraceLocal("Keyboard timer fired off, threadId={0}, time={1}", Thread.CurrentThread.ManagedThreadId, DateTime.Now.ToString());

                    // Release all the keys pressed previously on the timer timeout 
                    // This is to emulate keyboard autorepeat capability which cannot be supported
                    // using message based remote protocal.
                    if (m_vkPressed != 0)
                    {
                        InjectKeyUp(m_vkPressed);
                        m_vkPressed = 0;
                    }

                    if (m_keyMod != 0)
                    {
                        foreach (KeyValuePair<ushort, ushort> pair in HIDKeyMap.HidModMap)
                        {
                            if ((pair.Key & m_keyMod) != 0)
                            {
                                InjectKeyUp(pair.Value);
                            }
                        }

                        m_keyMod = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Failed to inject key msg, err={0}", ex.Message.ToString());
            }
        }

        /// <summary>
        /// Virtual, so a subclass can redirect key injection away from SysInputKeyboard.
        /// </summary>
        protected virtual void InjectKeyDown(ushort wVk)
        {
            m_sysInputKeyboard.InjectKeyDown(wVk);
        }

        protected virtual void InjectKeyUp(ushort wVk)
        {
            m_sysInputKeyboard.InjectKeyUp(wVk);
        }
    }
}
