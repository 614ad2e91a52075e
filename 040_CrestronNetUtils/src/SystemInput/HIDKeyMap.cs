/*
 * Translates HID modifier and key usage codes into Windows virtual-key codes through two lookup
 * tables that the static constructor fills once. CreateModMap and CreateKeycodeMap register each
 * pair through _AM and _AK, which store the VK value narrowed to a byte. The two Convert methods
 * are the read path and return 0 for any code without an entry, so callers must treat 0 as
 * unmapped.
 */
using System.Collections.Generic;

namespace Crestron.Net.Utils.SystemInput
{
  public static class HIDKeyMap
  {
    static Dictionary<ushort, ushort> m_hidModMap;
    static Dictionary<ushort, ushort> m_hidKeycodeMap;

    /// <summary>
    /// Returns the live dictionary, so any change a caller makes affects every later lookup. There
    /// is no matching accessor for the key code table.
    /// </summary>
    public static Dictionary<ushort, ushort> HidModMap
    {
      get { return m_hidModMap; }
    }

    /// <summary>
    /// Both dictionaries must exist before the Create calls run. A duplicate key in either table
    /// would make Add throw, and the type would fail to initialize.
    /// </summary>
    static HIDKeyMap()
    {
      m_hidModMap = new Dictionary<ushort, ushort>();
      m_hidKeycodeMap = new Dictionary<ushort, ushort>();

      CreateModMap();
      CreateKeycodeMap();
    }

    public static ushort ConvertHidkeyCodeToWVK(ushort hidKeyCode)
    {
      ushort nVk;
      if (m_hidKeycodeMap.TryGetValue(hidKeyCode, out nVk))
        return nVk;
      return 0;
    }

    public static ushort ConvertHidKeyModToWVK(ushort hidMod)
    {
      ushort nVk;
      if (m_hidModMap.TryGetValue(hidMod, out nVk))
        return nVk;
      return 0;
    }

    // Internal functions
    private static void CreateModMap()
    {
      // Left and right variants share VK_CONTROL, VK_SHIFT and VK_MENU, so the side is lost for
      // those three. The GUI keys keep separate left and right codes.
      _AM(HIDMod.LeftCtrl, VK.VK_CONTROL);  // Left Ctrl
      _AM(HIDMod.LeftShift, VK.VK_SHIFT);   // Left Shift
      _AM(HIDMod.LeftAlt, VK.VK_MENU);      // Left Alt
      _AM(HIDMod.LeftGui, VK.VK_LWIN);      // Left GUI (Win)
      _AM(HIDMod.RightCtrl, VK.VK_CONTROL); // Right Control
      _AM(HIDMod.RightShift, VK.VK_SHIFT);  // Right Shift
      _AM(HIDMod.RightAlt, VK.VK_MENU);     // Right Alt
      _AM(HIDMod.RightGui, VK.VK_RWIN);     // Right GUI (Win)
    }

    private static void _AM(HIDMod mod, VK vk)
    {
      // The cast to byte keeps only the low 8 bits of the VK value before it is widened back to
      // ushort.
      m_hidModMap.Add((ushort)mod, (byte)vk);
    }

    private static void CreateKeycodeMap()
    {
      // Keys are HID usage IDs: 4 to 29 are A to Z, 30 to 38 are the digits 1 to 9, and 39 is 0.
      // Codes 50 and 100 have no entry. Both 40 and 88 map to VK_RETURN, so keypad Enter gives the
      // same result as the main Enter key.
      _AK( 4, VK.VK_A);
      _AK( 5, VK.VK_B);
      _AK( 6, VK.VK_C);
      _AK( 7, VK.VK_D);
      _AK( 8, VK.VK_E);
      _AK( 9, VK.VK_F);
      _AK(10, VK.VK_G);
      _AK(11, VK.VK_H);
      _AK(12, VK.VK_I);
      _AK(13, VK.VK_J);
      _AK(14, VK.VK_K);
      _AK(15, VK.VK_L);
      _AK(16, VK.VK_M);
      _AK(17, VK.VK_N);
      _AK(18, VK.VK_O);
      _AK(19, VK.VK_P);
      _AK(20, VK.VK_Q);
      _AK(21, VK.VK_R);
      _AK(22, VK.VK_S);
      _AK(23, VK.VK_T);
      _AK(24, VK.VK_U);
      _AK(25, VK.VK_V);
      _AK(26, VK.VK_W);
      _AK(27, VK.VK_X);
      _AK(28, VK.VK_Y);
      _AK(29, VK.VK_Z);
      _AK(30, VK.VK_1);
      _AK(31, VK.VK_2);
      _AK(32, VK.VK_3);
      _AK(33, VK.VK_4);
      _AK(34, VK.VK_5);
      _AK(35, VK.VK_6);
      _AK(36, VK.VK_7);
      _AK(37, VK.VK_8);
      _AK(38, VK.VK_9);
      _AK(39, VK.VK_0);
      _AK(40, VK.VK_RETURN);
      _AK(41, VK.VK_ESCAPE);
      _AK(42, VK.VK_BACK);
      _AK(43, VK.VK_TAB);
      _AK(44, VK.VK_SPACE);
      _AK(45, VK.VK_OEM_MINUS);
      _AK(46, VK.VK_OEM_PLUS);
      _AK(47, VK.VK_OEM_4);
      _AK(48, VK.VK_OEM_6);
      _AK(49, VK.VK_OEM_5);
      _AK(51, VK.VK_OEM_1);
      _AK(52, VK.VK_OEM_7);
      _AK(53, VK.VK_OEM_3);
      _AK(54, VK.VK_OEM_COMMA);
      _AK(55, VK.VK_OEM_PERIOD);
      _AK(56, VK.VK_OEM_2);
      _AK(57, VK.VK_CAPITAL);
      _AK(58, VK.VK_F1);
      _AK(59, VK.VK_F2);
      _AK(60, VK.VK_F3);
      _AK(61, VK.VK_F4);
      _AK(62, VK.VK_F5);
      _AK(63, VK.VK_F6);
      _AK(64, VK.VK_F7);
      _AK(65, VK.VK_F8);
      _AK(66, VK.VK_F9);
      _AK(67, VK.VK_F10);
      _AK(68, VK.VK_F11);
      _AK(69, VK.VK_F12);
      _AK(70, VK.VK_PRINT);
      _AK(71, VK.VK_SCROLL);
      _AK(72, VK.VK_PAUSE);
      _AK(73, VK.VK_INSERT);
      _AK(74, VK.VK_HOME);
      _AK(75, VK.VK_PRIOR);
      _AK(76, VK.VK_DELETE);
      _AK(77, VK.VK_END);
      _AK(78, VK.VK_NEXT);
      _AK(79, VK.VK_RIGHT);
      _AK(80, VK.VK_LEFT);
      _AK(81, VK.VK_DOWN);
      _AK(82, VK.VK_UP);
      _AK(83, VK.VK_NUMLOCK);
      _AK(84, VK.VK_DIVIDE);
      _AK(85, VK.VK_MULTIPLY);
      _AK(86, VK.VK_SUBTRACT);
      _AK(87, VK.VK_ADD);
      _AK(88, VK.VK_RETURN);
      _AK(89, VK.VK_NUMPAD1);
      _AK(90, VK.VK_NUMPAD2);
      _AK(91, VK.VK_NUMPAD3);
      _AK(92, VK.VK_NUMPAD4);
      _AK(93, VK.VK_NUMPAD5);
      _AK(94, VK.VK_NUMPAD6);
      _AK(95, VK.VK_NUMPAD7);
      _AK(96, VK.VK_NUMPAD8);
      _AK(97, VK.VK_NUMPAD9);
      _AK(98, VK.VK_NUMPAD0);
      _AK(99, VK.VK_DECIMAL);
      _AK(101, VK.VK_APPS);       // Windows Application Menu Key
    }

    private static void _AK(ushort hidKeyCode, VK wvk)
    {
      // Same byte narrowing as _AM. Add throws if a key code is registered twice.
      m_hidKeycodeMap.Add(hidKeyCode, (byte)wvk);
    }
  }
  
}
