/*
 * Turns HID usage page numbers into readable names for HidInterfaceHandler's descriptor dump; any
 * page not in the table becomes "Unknown".
 */
using HidSharp;
using HidSharp.Reports;
using System.Collections.Generic;
using System.Security.Cryptography;

public static class UsagePageDescriptions
{
    public static string GetDescription(ushort usagePage)
    {
        if (UsagePageMap.TryGetValue(usagePage, out var description))
        {
            return description;
        }

        return "Unknown";
    }

    /// <summary>
    /// 0xFF00 is the only vendor-defined page listed, so pages 0xFF01 to 0xFFFF read "Unknown" and
    /// never match the "Vendor-defined" check in HidDeviceManager.
    /// </summary>
    private static readonly Dictionary<ushort, string> UsagePageMap = new Dictionary<ushort, string>
    {
        { 0x01, "Generic Desktop Controls" },
        { 0x02, "Simulation Controls" },
        { 0x03, "VR Controls" },
        { 0x04, "Sport Controls" },
        { 0x05, "Game Controls" },
        { 0x06, "Generic Device Controls" },
        { 0x07, "Keyboard/Keypad" },
        { 0x08, "LEDs" },
        { 0x09, "Button" },
        { 0x0A, "Ordinal" },
        { 0x0B, "Telephony Devices" },
        { 0x0C, "Consumer Devices" },
        { 0x0D, "Digitizers" },
        { 0x0E, "Haptics" },
        { 0x0F, "Physical Input Device" },
        { 0xFF00, "Vendor-defined" }
    };
}
