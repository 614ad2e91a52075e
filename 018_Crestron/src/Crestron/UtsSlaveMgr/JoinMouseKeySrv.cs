using System;
using Crestron.Net.Utils;
using Crestron.Net.Utils.SystemInput;
using Crestron.Net.Utils.Win32.SysInput.HID;

namespace Crestron.UtsSlaveMgr
{
    /// <summary>
    /// Digital join of a system key. The value of each join is the virtual-key code it presses.
    /// </summary>
    internal enum DMKJ : ushort
    {
    }

    /// <summary>
    /// Mouse-key join service: turns system key joins into key presses on this machine.
    /// </summary>
    internal class JoinMouseKeySrv : IDisposable
    {
        private SysInputKeyboard m_keyboard;

        public void Initialize()
        {
            m_keyboard = new SysInputKeyboard();
            m_keyboard.Initialize();
        }

        /// <summary>
        /// A pressed value sends key down, a released value sends key up.
        /// </summary>
        public void OnDigitalKey(DMKJ iJoin, int iValue)
        {
            DbgTrace.TraceVerbose("JoinMouseKeySrv: key join={0}, value={1}", iJoin, iValue);
            if (iValue == JoinMKDef.Pressed)
            {
                m_keyboard.InjectKeyDown((ushort)iJoin);
            }
            else
            {
                m_keyboard.InjectKeyUp((ushort)iJoin);
            }
        }

        public void Dispose()
        {
            if (m_keyboard != null)
            {
                m_keyboard.Dispose();
                m_keyboard = null;
            }
        }
    }
}
