using System;

namespace Crestron.Net.Utils.Win32.SysInput.HID
{
    /// <summary>
    /// Injects key presses and releases by virtual-key code.
    /// </summary>
    public class SysInputKeyboard : IDisposable
    {
        public void Initialize()
        {
        }

        public void Dispose()
        {
        }

        public void InjectKeyDown(ushort wVk)
        {
            SendInputNative.SendKey(wVk, 0);
        }

        public void InjectKeyUp(ushort wVk)
        {
            SendInputNative.SendKey(wVk, SendInputNative.KEYEVENTF_KEYUP);
        }
    }
}
