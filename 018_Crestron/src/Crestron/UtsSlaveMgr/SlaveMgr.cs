/*
 * Handles the manager slave, which opens no CIP listener and acts only on the TraceFlag analog
 * join. At start-up it reads a standby-test switch from a debug INI file and pushes it to the main
 * window. Later TraceFlag values set the trace flags, can turn that switch on or off and save it
 * back to the file, and use bits 8 and up as a command that hides or shows desktop windows found
 * by title or class. The other send overrides have no effect.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using Crestron.Net.Utils;
using Crestron.Net.Utils.Win32;
using Crestron.Net.Socket;
using Newtonsoft.Json.Linq;
using CsMsgType = Crestron.Net.Socket.CnsMsgType;

namespace Crestron.UtsSlaveMgr
{
    class SlaveMgr : SlaveServerBase
    {
        /// <summary>
        /// Command codes taken from the TraceFlag value shifted right by 8, starting at 1, so
        /// 0x0100 selects HideLync and 0x0A00 selects RestoreLyncBackground.
        /// </summary>
        public enum SpecialTraceFlag
        {
            HideLync = 1,
            RestoreLync,
            HideSetup,
            RestoreSetup,
            HideLyncCurtain,
            RestoreLyncCurtain,
            HideLyncAlertNotification,
            RestoreLyncAlertNotification,
            HideLyncBackground,
            RestoreLyncBackground
        }

        private string Ini_DebugSection = "Debug";
        private string Ini_StandbyTestKey = "EnableStandbyTest";
        /// <summary>
        /// Uses the CRESTRON_SETTINGS folder when that variable is set and a fixed default folder
        /// otherwise; the same path is used for reading and for writing.
        /// </summary>
        private string Ini_File = (Environment.GetEnvironmentVariable("CRESTRON_SETTINGS") ?? @"d:\settings") + @"\~debug.ini";
        public SlaveMgr(IpcServer ipcServer, MainWindow mainWindow, SlaveType type) : base(ipcServer, mainWindow, type)
        {

        }

        public override void Initialize()
        {
            // GetPrivateProfileInt returns the default 0 when the key or file is missing. Only a
            // stored 1 enables the test, and any other value, 2 included, disables it.
            uint bStandbyTest = PInvoke.GetPrivateProfileInt(Ini_DebugSection, Ini_StandbyTestKey, 0, Ini_File);
            m_mainWindow.EnableStbyTest = bStandbyTest == 1 ? true : false;

            DbgTrace.TraceVerbose("Enable Standby test = {0}", bStandbyTest);
        }

        public override void SendDigital(int iJoin, int iValue)
        {
            Digital d = (Digital)iJoin;
        }


        public override void SendAnalog(int iJoin, int iValue)
        {
            Analog a = (Analog)iJoin;
            
            // Only the TraceFlag join is handled; any other analog join is ignored.
            if (a == Analog.TraceFlag)
            {
                // The full value becomes the trace flags, including the upper bits that
                // OnTraceFlagSpecial reads as commands.
                DbgTrace.SetTraceFlags(iValue);
                DbgTrace.TraceAlways("OnConsoleCmd - trace, ivalue={0}", iValue);

                // Cast to short, so only the low 16 bits reach the special handling.
                OnTraceFlagSpecial((short)iValue);
            }

        }


        public override void SendSerial(int iJoin, string str)
        {
        }

        private void OnTraceFlagSpecial(short iValue)
        {
            PInvoke.RECT theRect = new PInvoke.RECT();

            // Bit 10 turns the standby test on and bit 11 turns it off, and either choice is
            // written to the INI file so it holds after a restart. Because of the else, a value
            // with both bits set only enables it.
            if ((iValue & 1024) == 1024)
            {
                m_mainWindow.EnableStbyTest = true;
                DbgTrace.TraceAlways("Enable Standby test");
                PInvoke.WritePrivateProfileString(Ini_DebugSection, Ini_StandbyTestKey, "1", Ini_File);
            }
            else if ((iValue & 2048) == 2048)
            {
                m_mainWindow.EnableStbyTest = false;
                DbgTrace.TraceAlways("Disable Standby test");
                PInvoke.WritePrivateProfileString(Ini_DebugSection, Ini_StandbyTestKey, "0", Ini_File);
            }

            // The whole upper byte is read as a command, so the standby bits also count. 0x0500
            // enables the standby test and also selects HideLyncCurtain (5), while 0x0400 alone
            // selects RestoreSetup (4), which does nothing.
            SpecialTraceFlag bSpecialFlag = (SpecialTraceFlag)(iValue >> 8);

            switch (bSpecialFlag)
            {
                case SpecialTraceFlag.HideLync:

                    // The container window is found by its title; its rectangle is read only so it
                    // can be traced before hiding.
                    IntPtr hConsoleContainerWnd = PInvoke.FindWindow(null, "Console Screen Container");

                    if (hConsoleContainerWnd != IntPtr.Zero)
                    {
                        PInvoke.GetWindowRect(hConsoleContainerWnd, ref theRect);
                        PInvoke.ShowWindow(hConsoleContainerWnd, PInvoke.SW_HIDE);

                        DbgTrace.TraceInformation("Hide Lync window, l={0}, t={1}, r={2}, b={3}", theRect.x1, theRect.y1, theRect.x2, theRect.y2);
                    }

                    // The second window is found by its class name, and a missing window is
                    // skipped without error.
                    IntPtr hWnd = PInvoke.FindWindow("CommunicatorMainWindowClass", null);

                    if (hWnd != IntPtr.Zero)
                    {
                        PInvoke.ShowWindow(hWnd, PInvoke.SW_HIDE);
                    }
                    break;
                case SpecialTraceFlag.RestoreLync:
                    
                    // Shows the same two windows again; the trace writes fixed zeros and not a
                    // stored position.
                    hConsoleContainerWnd = PInvoke.FindWindow(null, "Console Screen Container");

                    if (hConsoleContainerWnd != IntPtr.Zero)
                    {
                        PInvoke.ShowWindow(hConsoleContainerWnd, PInvoke.SW_SHOW);

                        DbgTrace.TraceInformation("Restore Lync window, l={0}, t={1}", 0, 0);
                    }

                    hWnd = PInvoke.FindWindow("CommunicatorMainWindowClass", null);

                    if (hWnd != IntPtr.Zero)
                    {
                        PInvoke.ShowWindow(hWnd, PInvoke.SW_SHOW);
                    }
                    break;
                case SpecialTraceFlag.HideLyncCurtain:
                    
                    // The curtain and background windows are matched by exact title only.
                    hConsoleContainerWnd = PInvoke.FindWindow(null, "Curtain");

                    if (hConsoleContainerWnd != IntPtr.Zero)
                    {
                        PInvoke.ShowWindow(hConsoleContainerWnd, PInvoke.SW_HIDE);
                    }
                    break;
                case SpecialTraceFlag.RestoreLyncCurtain:
                    
                    hConsoleContainerWnd = PInvoke.FindWindow(null, "Curtain");

                    if (hConsoleContainerWnd != IntPtr.Zero)
                    {
                        PInvoke.ShowWindow(hConsoleContainerWnd, PInvoke.SW_SHOW);
                    }
                    break;
                case SpecialTraceFlag.HideLyncBackground:
                    
                    hConsoleContainerWnd = PInvoke.FindWindow(null, "Background");

                    if (hConsoleContainerWnd != IntPtr.Zero)
                    {
                        PInvoke.ShowWindow(hConsoleContainerWnd, PInvoke.SW_HIDE);
                    }
                    break;
                case SpecialTraceFlag.RestoreLyncBackground:                    
                    hConsoleContainerWnd = PInvoke.FindWindow(null, "Background");

                    if (hConsoleContainerWnd != IntPtr.Zero)
                    {
                        PInvoke.ShowWindow(hConsoleContainerWnd, PInvoke.SW_SHOW);
                    }
                    break;
                case SpecialTraceFlag.HideSetup:
                    break;

                case SpecialTraceFlag.RestoreSetup:
                    break;

                case SpecialTraceFlag.HideLyncAlertNotification:
                    break;

                case SpecialTraceFlag.RestoreLyncAlertNotification:
                    break;
                default:
                    break;
            }
        }
    }
}
