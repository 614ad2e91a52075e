using System;
using System.Runtime.InteropServices;

namespace Crestron.Net.Utils.Win32.SysInput.HID
{
    /// <summary>
    /// Single-finger touch injection (Windows 8 and later). SetTouchLocation moves a touch that is
    /// down; TouchDown and TouchUp start and end it. Coordinates are screen pixels.
    /// </summary>
    public static class TouchEvent
    {
        private const uint PT_TOUCH = 2;
        private const uint TOUCH_FEEDBACK_DEFAULT = 1;
        private const uint POINTER_FLAG_INRANGE = 0x0002;
        private const uint POINTER_FLAG_INCONTACT = 0x0004;
        private const uint POINTER_FLAG_DOWN = 0x00010000;
        private const uint POINTER_FLAG_UPDATE = 0x00020000;
        private const uint POINTER_FLAG_UP = 0x00040000;
        private const uint TOUCH_MASK_CONTACTAREA = 0x0001;
        private const int ContactRadius = 2;

        [StructLayout(LayoutKind.Sequential)]
        private struct POINT
        {
            public int x;
            public int y;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct POINTER_INFO
        {
            public uint pointerType;
            public uint pointerId;
            public uint frameId;
            public uint pointerFlags;
            public IntPtr sourceDevice;
            public IntPtr hwndTarget;
            public POINT ptPixelLocation;
            public POINT ptHimetricLocation;
            public POINT ptPixelLocationRaw;
            public POINT ptHimetricLocationRaw;
            public uint dwTime;
            public uint historyCount;
            public int inputData;
            public uint dwKeyStates;
            public ulong PerformanceCount;
            public int ButtonChangeType;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct POINTER_TOUCH_INFO
        {
            public POINTER_INFO pointerInfo;
            public uint touchFlags;
            public uint touchMask;
            public RECT rcContact;
            public RECT rcContactRaw;
            public uint orientation;
            public uint pressure;
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool InitializeTouchInjection(uint maxCount, uint dwMode);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool InjectTouchInput(uint count, [In] POINTER_TOUCH_INFO[] contacts);

        private static readonly object m_sync = new object();
        private static bool m_bDown;
        private static POINTER_TOUCH_INFO m_contact;

        public static bool Initialize(bool bEnable)
        {
            if (!bEnable)
                return true;
            return InitializeTouchInjection(1, TOUCH_FEEDBACK_DEFAULT);
        }

        public static bool TouchDown(int iX, int iY)
        {
            lock (m_sync)
            {
                SetContact(iX, iY, POINTER_FLAG_DOWN | POINTER_FLAG_INRANGE | POINTER_FLAG_INCONTACT);
                m_bDown = Inject();
                return m_bDown;
            }
        }

        public static bool TouchUp(int iX, int iY)
        {
            lock (m_sync)
            {
                SetContact(iX, iY, POINTER_FLAG_UP);
                m_bDown = false;
                return Inject();
            }
        }

        public static bool SetTouchLocation(int iX, int iY)
        {
            lock (m_sync)
            {
                if (!m_bDown)
                    return false;
                SetContact(iX, iY, POINTER_FLAG_UPDATE | POINTER_FLAG_INRANGE | POINTER_FLAG_INCONTACT);
                return Inject();
            }
        }

        private static void SetContact(int iX, int iY, uint flags)
        {
            m_contact.pointerInfo.pointerType = PT_TOUCH;
            m_contact.pointerInfo.pointerId = 0;
            m_contact.pointerInfo.pointerFlags = flags;
            m_contact.pointerInfo.ptPixelLocation.x = iX;
            m_contact.pointerInfo.ptPixelLocation.y = iY;
            m_contact.touchMask = TOUCH_MASK_CONTACTAREA;
            m_contact.rcContact.left = iX - ContactRadius;
            m_contact.rcContact.right = iX + ContactRadius;
            m_contact.rcContact.top = iY - ContactRadius;
            m_contact.rcContact.bottom = iY + ContactRadius;
        }

        private static bool Inject()
        {
            return InjectTouchInput(1, new[] { m_contact });
        }
    }
}
