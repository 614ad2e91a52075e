/*
 * Drives a USB sound bar through vendor control transfers: switching its UAC1 identity to UAC2,
 * reading its four-byte version, and sending a setup packet read from the app configuration. Each
 * public operation opens the device matched by one of two finders and starts from a GeneralError
 * result. It leaves the opened device in that DeviceResult so the caller can close it. Exit codes
 * come from UsbDev.ExitVal, except that a successful version read returns the packed version
 * number.
 */
using System;
using System.Configuration;
using System.Globalization;
using System.Text;
using LibUsbDotNet;
using LibUsbDotNet.Main;

public static class SoundBar
{
    /// <summary>
    /// Selects the Value field sent by SwitchToUAC2: Original sends 0x02 and NewAndImproved sends
    /// 0x08.
    /// </summary>
    public enum SwitchType
    {
        Original,
        NewAndImproved
    }

    /// <summary>
    /// Both finders use vendor id 0x14BE and differ only in product id; 0x32 and 0x33 are the same
    /// ids as the vid_14be&amp;pid_0032 and vid_14be&amp;pid_0033 strings that Main dispatches on.
    /// </summary>
    private static readonly UsbDeviceFinder _soundBarFinderUAC1 = new UsbDeviceFinder(0x14BE, 0x32);
    private static readonly UsbDeviceFinder _soundBarFinderUAC2 = new UsbDeviceFinder(0x14BE, 0x33);

    public static UsbDeviceFinder Uac1Finder
    {
        get { return _soundBarFinderUAC1; }
    }

    public static UsbDeviceFinder Uac2Finder
    {
        get { return _soundBarFinderUAC2; }
    }

    /// <summary>
    /// Opens the UAC1 device, sends a one-byte control request in the host-to-device direction,
    /// then resets the device. Success is reported whenever the device opens and casts to
    /// IUsbDevice, because the ControlTransfer return value and byte count are not examined. If the
    /// cast fails, ExitCode stays GeneralError but result.Device still holds the opened device.
    /// </summary>
    public static UsbDev.DeviceResult SwitchToUAC2(SwitchType switchType = SwitchType.Original)
    {
        var result = UsbDev.DeviceResult.GeneralError();

        result.Device = UsbDevice.OpenUsbDevice(Uac1Finder);
        if (result.Device == null)
        {
            result.ExitCode = (int) UsbDev.ExitVal.DeviceNotFound;
        }
        else
        {
            var device = result.Device as IUsbDevice;

            if (device != null)
            {
                var setupPacket = new UsbSetupPacket(
                    0x41, // RequestType
                    0x03, // Request
                    switchType == SwitchType.Original ? (short) 0x02 : (short) 0x08, // Value
                    0x00, // Index
                    0x01);

                // The single data byte matches the packet's Length of 0x01.
                var buffer = new byte[] {0xFF};

                int transferred;
                device.ControlTransfer(ref setupPacket, buffer, buffer.Length, out transferred);
                // The reset comes after the transfer, and the same handle stays in result.Device
                // for the caller to close.
                device.ResetDevice();
                result.ExitCode = (int) UsbDev.ExitVal.Success;
            }
        }

        return result;
    }

    /// <summary>
    /// Sends a device-to-host request to the UAC1 or UAC2 device asking for four bytes. On a full
    /// four-byte read, v receives the bytes as dotted decimal and ExitCode receives them packed
    /// with the first byte most significant. A short read gives TransferFailure and leaves v
    /// unchanged.
    /// </summary>
    public static UsbDev.DeviceResult Version(ref string v, bool uac2 = false)
    {
        var t = uac2 ? "UAC2" : "UAC1";
        Console.WriteLine("Getting version for " + t);
        var result = UsbDev.DeviceResult.GeneralError();
        result.Device = UsbDevice.OpenUsbDevice(uac2 ? Uac2Finder : Uac1Finder);
        if (result.Device == null)
        {
            Console.WriteLine("Device not found!");
            result.ExitCode = (int) UsbDev.ExitVal.DeviceNotFound;
        }
        else
        {
            // If the opened device does not cast to IUsbInterface, nothing is read and ExitCode
            // stays GeneralError.
            var device = result.Device as IUsbInterface;
            if (device != null)
            {
                const short versionLen = 4;

                var setupPacket = new UsbSetupPacket(
                    0xC1, // RequestType
                    0x05, // Request
                    0x02, // Value
                    0x00, // Index
                    versionLen); // length

                var buffer = new byte[versionLen];
                int transferred;
                device.ControlTransfer(ref setupPacket, buffer, buffer.Length, out transferred);
                if (transferred == versionLen)
                {
                    var vs = new StringBuilder();
                    for (var i = 0; i < versionLen; i++)
                    {
                        if (i >= versionLen - 1)
                        {
                            vs.Append(string.Format("{0}", buffer[i]));
                        }
                        else
                        {
                            vs.Append(string.Format("{0}.", buffer[i]));
                        }
                    }
                    System.Diagnostics.Trace.TraceInformation(vs.ToString());
                    Console.WriteLine(string.Format("version {0}", vs));
                    v = vs.ToString();

                    // With BitConverter reading little-endian, reversing makes buffer[0] the most
                    // significant byte: 1, 2, 3, 4 becomes 4, 3, 2, 1 and is read as 0x01020304,
                    // which becomes the exit code.
                    Array.Reverse(buffer);

                    result.ExitCode = BitConverter.ToInt32(buffer, 0);
                }
                else
                {
                    result.ExitCode = (int) UsbDev.ExitVal.TransferFailure;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Sends the packet described by the SetupPacket app setting to the UAC1 device, sizes the data
    /// buffer from the packet's Length, and prints the return value, byte count, packet fields and
    /// each received byte. ExitCode becomes Success only when ControlTransfer returns true. An
    /// unparsable setting or a caught exception leaves GeneralError.
    /// </summary>
    public static UsbDev.DeviceResult Test()
    {
        var result = UsbDev.DeviceResult.GeneralError();
        result.Device = UsbDevice.OpenUsbDevice(Uac1Finder);
        if (result.Device == null)
        {
            result.ExitCode = (int) UsbDev.ExitVal.DeviceNotFound;
        }
        else
        {
            var device = result.Device as IUsbInterface;
            // Printed as context ahead of any caught exception.
            var lastOp = "Getting SetupPacket";
            try
            {
                result.ExitCode = (int) UsbDev.ExitVal.GeneralError;

                var pkt = ConstructPacket("SetupPacket");
                if (pkt.Item2)
                {
                    var packet = pkt.Item1;
                    var buffer = new byte[packet.Length];

                    int transfered;
                    var ret = device.ControlTransfer(ref packet, buffer, buffer.Length, out transfered);

                    Console.WriteLine(string.Format("SetFeature result[{0}] byes transferred [{1}]", ret, transfered));
                    Console.WriteLine(
                        string.Format("Setup RequestType[0x{0:X}] Request[0x{1:X}] Value[0x{2:X}] Index[0x{3:X}] Length[0x{4:X}]",
                            packet.RequestType, packet.Request, packet.Value, packet.Index, packet.Length));
                    if (ret)
                    {
                        var idx = 0;
                        foreach (var b in buffer)
                        {
                            Console.WriteLine(string.Format("byte[{0}] = 0x{1:X}", idx++, b));
                        }
                        result.ExitCode = (int) UsbDev.ExitVal.Success;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(lastOp);
                Console.WriteLine(ex);
            }
        }
        return result;
    }

    /// <summary>
    /// Parses an app setting of five comma-separated hex fields in the order RequestType, Request,
    /// Value, Index, Length, e.g. "C1,05,2,0,4". HexNumber allows surrounding whitespace but no 0x
    /// prefix, and the short fields take a full 16-bit pattern, so FFFF parses as -1. Fields beyond
    /// the fifth are ignored. Item2 is true only when all five fields parse; otherwise the step
    /// reached is printed and a default packet comes back with false.
    /// </summary>
    private static Tuple<UsbSetupPacket, bool> ConstructPacket(string appKey)
    {
        var lastOp = string.Empty;
        var packet = new UsbSetupPacket();
        var retVal = new Tuple<UsbSetupPacket, bool>(packet, false);
        try
        {
            var pkt = ConfigurationManager.AppSettings[appKey];
            lastOp = "Converting " + appKey;
            // A missing key gives null, so Split throws and is reported under the plain Converting
            // message; fewer than five fields throw at the first missing index.
            var strArray = pkt.Split(',');

            var idx = 0;
            lastOp = "Converting " + appKey + " RequestType";
            packet.RequestType = byte.Parse(strArray[idx++], System.Globalization.NumberStyles.HexNumber);
            lastOp = "Converting " + appKey + " Request";
            packet.Request = byte.Parse(strArray[idx++], System.Globalization.NumberStyles.HexNumber);
            lastOp = "Converting " + appKey + " Value";
            packet.Value = short.Parse(strArray[idx++], System.Globalization.NumberStyles.HexNumber);
            lastOp = "Converting " + appKey + " Index";
            packet.Index = short.Parse(strArray[idx++], System.Globalization.NumberStyles.HexNumber);
            lastOp = "Converting " + appKey + " Length";
            packet.Length = short.Parse(strArray[idx++], System.Globalization.NumberStyles.HexNumber);
            retVal = new Tuple<UsbSetupPacket, bool>(packet, true);
        }
        catch (Exception ex)
        {
            Console.WriteLine(lastOp);
            Console.WriteLine(ex);
        }
        return retVal;
    }
}
