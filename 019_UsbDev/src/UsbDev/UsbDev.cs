/*
 * Command-line entry point that takes a verb and a device id, runs the matching SoundBar operation
 * and returns its exit code to the process. DeviceResult carries the opened device and the codes
 * from SoundBar back to Main. The static _result holds the last result so that Main's finally
 * block can release and close that device and shut LibUsbDotNet down. Version strings that are
 * read successfully are also written to a settings file through the Win32 profile API.
 */
using System;
using System.Runtime.InteropServices;
using LibUsbDotNet;
using LibUsbDotNet.Main;
using System.Diagnostics;

namespace UsbDev
{
    /// <summary>
    /// Device can be non-null even when ExitCode reports failure, so the receiver is responsible
    /// for closing it.
    /// </summary>
    public struct DeviceResult
    {
        public UsbDevice Device { get; set; }

        public ErrorCode DeviceCode { get; set; }

        public int ExitCode { get; set; }

        /// <summary>
        /// Exit code 1 equals ExitVal.None; _result starts from this value.
        /// </summary>
        public static DeviceResult Empty()
        {
            return new DeviceResult
            {
                Device = null,
                DeviceCode = ErrorCode.Success,
                ExitCode = 1
            };
        }

        /// <summary>
        /// The starting value for each SoundBar operation, which overwrites ExitCode on the paths
        /// it handles.
        /// </summary>
        public static DeviceResult GeneralError()
        {
            return new DeviceResult
            {
                Device = null,
                DeviceCode = ErrorCode.Success,
                ExitCode = (int)ExitVal.GeneralError
            };
        }
    }

    class Program
    {
        [DllImport("kernel32")]
        public static extern bool WritePrivateProfileString(string section, string key,
            string val, string filePath);
        /// <summary>
        /// Writes msg as key Version in section SB of hwSettings\hw.dat, under the directory named
        /// by an environment variable. If that variable is unset, the null concatenates as empty
        /// and the path begins at \hwSettings. Exceptions are swallowed and the API's return value
        /// is ignored, so a failed write never changes the exit code.
        /// </summary>
        private static void LogVersion(string msg)
        {
            try
            {
                string path = Environment.GetEnvironmentVariable("CRESTRON_USER");
                path += @"\hwSettings\hw.dat";
                WritePrivateProfileString("SB", "Version", msg, path);
            }
            catch (Exception ex) { }
        }
        /// <summary>
        /// Takes args[0] as the verb and args[1] as the device id, both trimmed and lower-cased, so
        /// "VER" and " Vid_14BE&amp;PID_0032 " match. A missing argument returns NoVerbArgument or
        /// NoDeviceArgument before any device is opened.
        /// </summary>
        public static int Main(string[] args)
        {
            try
            {
                if (args.Length == 0)
                {
                    _result.ExitCode = (int)ExitVal.NoVerbArgument;
                    Trace.TraceError($"[{DateTime.Now}] Required verb parameter missing");
                    return _result.ExitCode;
                }
                if (args.Length < 2)
                {
                    _result.ExitCode = (int)ExitVal.NoDeviceArgument;
                    Trace.TraceError($"[{DateTime.Now}] Required device parameter missing");
                    return _result.ExitCode;
                }

                var verb = args[0].Trim().ToLowerInvariant();
                var device = args[1].Trim().ToLowerInvariant();
                // The UAC1 id accepts switch, switchwithnewxmos, ver and test, while the UAC2 id
                // accepts only ver. Unknown verbs or devices leave Device null.
                switch (device)
                {
                    case SoundBar_UAC1:
                        switch (verb)
                        {
                            case SwitchWithNewXmos:
                                _result = SoundBar.SwitchToUAC2(SoundBar.SwitchType.NewAndImproved);
                                break;

                            case Switch:
                                _result = SoundBar.SwitchToUAC2(SoundBar.SwitchType.Original);
                                break;

                            case Version:
                                Console.WriteLine("Version request verb[" + verb + "]");
                                Console.WriteLine("Version request device[" + device + "]");
                                string ver = string.Empty;
                                _result = SoundBar.Version(ref ver);
                                // ver stays empty unless all four version bytes were read, so
                                // nothing is logged after a failed read.
                                if (ver.Length > 0) { LogVersion(ver); }
                                break;

                            case Test:
                                _result = SoundBar.Test();
                                break;

                            default:
                                _result.ExitCode = (int)ExitVal.UnknownVerb;
                                break;
                        }
                        break;

                    case SoundBar_UAC2:
                        if (verb == Version)
                        {
                            var ver = string.Empty;
                            _result = SoundBar.Version(ref ver, true);
                            if (ver.Length > 0) { LogVersion(ver); }
                        }
                        else
                        {
                            _result.ExitCode = (int)ExitVal.UnknownVerb;
                        }
                        break;

                    default:
                        _result.ExitCode = (int)ExitVal.UnknownDevice;
                        break;
                }

                Trace.TraceInformation($"[{DateTime.Now}] UsbDevice parameters [{args[0]} {args[1]}] exit code [{_result.ExitCode,8:x}]");
                return _result.ExitCode;
            }
            catch (Exception ex)
            {
                _result.ExitCode = (int)ExitVal.Exception;
                // DeviceCode is prefixed only when it holds something other than Success.
                Trace.TraceError($"[{DateTime.Now}] {(_result.DeviceCode != ErrorCode.Success ? _result.DeviceCode + ":" : String.Empty) + ex.Message}");
            }
            finally
            {
                // Also runs after the early returns above, where Device is still null. Interface 0
                // is released before Close, and UsbDevice.Exit is called only when some operation
                // returned a device.
                if (_result.Device != null)
                {
                    if (_result.Device.IsOpen)
                    {
                        IUsbDevice wholeUsbDevice = _result.Device;
                        if (wholeUsbDevice != null)
                            wholeUsbDevice.ReleaseInterface(0);
                        _result.Device.Close();
                    }
                    _result.Device = null;
                    UsbDevice.Exit();
                }
            }

            return _result.ExitCode;
        }

        /// <summary>
        /// Static so the finally block sees the result that the switch last assigned.
        /// </summary>
        static DeviceResult _result = DeviceResult.Empty();
        private const string Switch = "switch";
        private const string SwitchWithNewXmos = "switchwithnewxmos";
        private const string Test = "test";
        private const string Version = "ver";
        /// <summary>
        /// Compared against the lower-cased argument, so these must stay lower case; they carry the
        /// same product ids as SoundBar's two finders.
        /// </summary>
        private const string SoundBar_UAC1 = @"vid_14be&pid_0032";
        private const string SoundBar_UAC2 = @"vid_14be&pid_0033";
    }

    /// <summary>
    /// Values returned as the process exit code; a successful version read returns the packed
    /// version instead of Success.
    /// </summary>
    public enum ExitVal
    {
        Success = 0x00,
        None = 0x01,
        Exception = 0x02,
        DeviceNotFound = 0x03,
        NoVerbArgument = 0x04,
        NoDeviceArgument = 0x05,
        UnknownVerb = 0x06,
        UnknownDevice = 0x07,
        TransferFailure = 0x08,
        GeneralError = 0xFF
    }
}
