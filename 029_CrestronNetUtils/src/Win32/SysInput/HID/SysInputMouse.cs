using System;

namespace Crestron.Net.Utils.Win32.SysInput.HID
{
    /// <summary>
    /// Injects mouse input into the desktop. Absolute coordinates are on HIDMgr's 0..0xFFFF scale,
    /// the one SendInput takes with MOUSEEVENTF_ABSOLUTE; relative ones are pixel deltas.
    /// </summary>
    public class SysInputMouse : IDisposable
    {
        public void Initialize()
        {
        }

        public void Dispose()
        {
        }

        public static void InjectMouseMoveEvent(int iX, int iY, bool bAbsolute)
        {
            SendInputNative.SendMouse(iX, iY, 0, SendInputNative.MOUSEEVENTF_MOVE | (bAbsolute ? SendInputNative.MOUSEEVENTF_ABSOLUTE : 0));
        }

        public void InjectMouseMove(int iX, int iY, bool bAbsolute)
        {
            InjectMouseMoveEvent(iX, iY, bAbsolute);
        }

        public void InjectLButtonDown(int iX, int iY, bool bAbsolute)
        {
            InjectButton(iX, iY, bAbsolute, SendInputNative.MOUSEEVENTF_LEFTDOWN);
        }

        public void InjectLButtonUP(int iX, int iY, bool bAbsolute)
        {
            InjectButton(iX, iY, bAbsolute, SendInputNative.MOUSEEVENTF_LEFTUP);
        }

        public void InjectRButtonDown(int iX, int iY, bool bAbsolute)
        {
            InjectButton(iX, iY, bAbsolute, SendInputNative.MOUSEEVENTF_RIGHTDOWN);
        }

        public void InjectRButtonUP(int iX, int iY, bool bAbsolute)
        {
            InjectButton(iX, iY, bAbsolute, SendInputNative.MOUSEEVENTF_RIGHTUP);
        }

        public void InjectMButtonMove(int iZ)
        {
            SendInputNative.SendMouse(0, 0, iZ, SendInputNative.MOUSEEVENTF_WHEEL);
        }

        // A relative button event with no movement clicks where the cursor is.
        private void InjectButton(int iX, int iY, bool bAbsolute, uint button)
        {
            uint flags = button;
            if (bAbsolute)
                flags |= SendInputNative.MOUSEEVENTF_MOVE | SendInputNative.MOUSEEVENTF_ABSOLUTE;
            else
                iX = iY = 0;
            SendInputNative.SendMouse(iX, iY, 0, flags);
        }
    }
}
