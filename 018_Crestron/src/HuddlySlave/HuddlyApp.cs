/*
 * Controls an external HuddlyIQ batch program for a detected camera. Init runs the batch with
 * "list" and waits for its output to end. It then reads Serial.txt for a camera name and serial
 * number and builds the argument string from them and the public option fields. StartHuddlyApp
 * stops the timer and any huddlyIQ processes, and only after Init succeeds does it hand
 * OnStartHuddly to the timer, which relaunches the batch with those arguments.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace HuddlySlave
{
    class HuddlyApp
    {
        private string cmdFile = "C:\\Program Files\\Crestron\\CCS400\\bin\\Huddly\\HuddlyIQ.bat";
        /// <summary>
        /// Empty until SetCameraName matches a name; while it is empty, GetSerialNumber accepts any
        /// camera line.
        /// </summary>
        private string cameraName = "";

        /// <summary>
        /// Built only by a successful Init, so changes to the option fields take effect at the next
        /// Init.
        /// </summary>
        private string arg_peopleCount;

        private Crestron.UtsSlaveMgr.DeviceTimer m_HuddlyIQTimer;

        public string cameraSNbr = "";
        public string autoFrame = "false";
        public string autoZoomMode = "normal";
        public string countingEnable = "true";
        public string countingMode = "false";

        public HuddlyApp()
        {
            m_HuddlyIQTimer = new Crestron.UtsSlaveMgr.DeviceTimer();
        }

        public bool Init()
        {
            // The output of the list call is discarded; the name and serial come from Serial.txt.
            ReadSerialNbr(cmdFile);
            cameraSNbr = GetSerialNumber();

            // GetSerialNumber returns "0" when no line matched. With the defaults and camera IQ,
            // the result reads name:IQ, Serial:<serial>, autoFrame:false, autoZoomMode:normal,
            // countingEnable:true, countingMode:false, throttle:5.
            if (cameraName.Length > 0 && cameraSNbr != "0")
            {
                arg_peopleCount = "name:{0}, Serial:{1}, autoFrame:{2}, autoZoomMode:{3}, countingEnable:{4}, countingMode:{5}, throttle:5";
                arg_peopleCount = String.Format(arg_peopleCount, cameraName, cameraSNbr, autoFrame, autoZoomMode, countingEnable, countingMode);


                Crestron.Net.Utils.DbgTrace.TraceAlways("Huddly: arg_peopleCount: " + arg_peopleCount);
                return true;
            }

            Crestron.Net.Utils.DbgTrace.TraceAlways("Huddly: No name or SN, cameraName:{0}, cameraSNbr:{1}", cameraName, cameraSNbr);

            return false;
        }

        public void SetCameraName(string name)
        {
            Crestron.Net.Utils.DbgTrace.TraceAlways("Huddly: SetCameraName to '{0}'", name);

            // Case-sensitive checks run in this order, so a name holding both IQ and Lite becomes
            // IQ, and IP maps to L1. An unmatched name leaves cameraName unchanged.
            if (name.Contains("IQ"))
            {
                cameraName = "IQ";
            }

            else if (name.Contains("Lite"))
            {
                cameraName = "Lite";
            }
            else if (name.Contains("Canvas"))
            {
                cameraName = "Canvas";
            }
            else if (name.Contains("IP"))
            {
                cameraName = "L1";
            }
            else if (name.Contains("L1"))
            {
                cameraName = "L1";
            }
            else if (name.Contains("S1"))
            {
                cameraName = "S1";
            }
            else
            {
                Crestron.Net.Utils.DbgTrace.TraceAlways("Huddly: ERROR in SetCameraName. the '"+name+"' camera is not handled");
            }
            Crestron.Net.Utils.DbgTrace.TraceAlways("Huddly: CameraName is set to '{0}'", cameraName);
        }

        public bool IsHuddlyCamera(string name)
        {
            // Canvas and L1 are not listed here, so such names pass only if they contain huddly in
            // any letter case.
            if (name.Contains("IQ") ||
                name.Contains("Lite") ||
                name.Contains("IP") ||
                name.Contains("S1") ||
                name.ToLower().Contains("huddly"))
            {
                Crestron.Net.Utils.DbgTrace.TraceAlways("Huddly: The '{0}' is a huddly camera", name);
                return true;
            }

            Crestron.Net.Utils.DbgTrace.TraceAlways("Huddly: The '{0}' is NOT a huddly camera", name);
            return false;
        }

        public void StopHuddlyApp()
        {
            try
            {
                Crestron.Net.Utils.DbgTrace.TraceAlways("Huddly: StopHuddlyApp is called");

                if (m_HuddlyIQTimer.IsTimerRunning())
                {
                    m_HuddlyIQTimer.StopTheTimer();
                }

                Process[] processes = Process.GetProcessesByName("huddlyIQ");
                foreach (Process p in processes)
                {
                    // CloseMainWindow returns false when a process has no main window, so
                    // windowless instances are killed at once. Any exception ends the loop and is
                    // only traced.
                    if (!p.CloseMainWindow())
                    {
                        // kill the application
                        p.Kill();
                    }
                }
                Crestron.Net.Utils.DbgTrace.TraceAlways("Huddly: StopHuddlyApp is done");

            }
            catch (Exception exHub)
            {
                Crestron.Net.Utils.DbgTrace.TraceAlways("Huddly: ERROR, Exception caught in HuddlyApp in StopHuddlyApp, Message:{0}", exHub.Message);
            }

        }

        public void StartHuddlyApp()
        {
            Crestron.Net.Utils.DbgTrace.TraceAlways("Huddly: StartHuddlyApp is called");
            //kill huddly app if it is running
            StopHuddlyApp();

            // Exceptions from Init, such as a missing Serial.txt, are not caught here and reach
            // the caller.
            if (!m_HuddlyIQTimer.IsTimerRunning())
            {
                if (Init())
                {
                    Crestron.Net.Utils.DbgTrace.TraceAlways("Huddly: will start huddly app now");
                    m_HuddlyIQTimer.StartDeviceTimer(new Action<string>(OnStartHuddly), 1, 5);
                }
                else
                {
                    Crestron.Net.Utils.DbgTrace.TraceAlways("Huddly: will NOT start huddly app");
                }
            }
            Crestron.Net.Utils.DbgTrace.TraceAlways("Huddly: StartHuddlyApp is done");
        }

        public string GetSerialNumber()
        {
            string[] lines = File.ReadAllLines("C:\\Program Files\\Crestron\\CCS400\\bin\\Huddly\\Serial.txt");

            // Scans from the last line up, so the last matching camera in the file wins.
            for (int i = lines.Count() - 1; i >= 0; i--)
            {
                string aLine = lines[i];
                Crestron.Net.Utils.DbgTrace.TraceAlways("Huddly: aLine: " + aLine);

                // A line qualifies when no name is set yet, when it contains the current name, or,
                // for L1, when it contains IP.
                if (aLine.Contains("Camera::"))
                {
                    // get camera name and serial number from the sting
                    if (cameraName.Length == 0 || aLine.Contains(cameraName) || (cameraName == "L1" && aLine.Contains("IP")))
                    {
                        string[] tokens = aLine.Split('\t');

                        // A line of Camera::, Huddly IQ and S123 separated by tabs gives three
                        // tokens; SetCameraName turns the second into IQ, and S123 is returned.
                        // Any other token count is skipped.
                        if (tokens.Count() == 3)
                        {
                            Crestron.Net.Utils.DbgTrace.TraceAlways("Huddly: tokens: " + tokens[0] + "," + tokens[1] + "," + tokens[2]);
                            Crestron.Net.Utils.DbgTrace.TraceAlways("Huddly: CameraName:{0}, Serial Number:{1}", tokens[1], tokens[2]);

                            SetCameraName(tokens[1]);

                            return tokens[2];
                        }
                    }
                }
            }
            return "0";
        }

        public void ReadSerialNbr(string cmdFile)
        {
            string arg = "list";
            LounchHuddlyIQ(cmdFile, arg);
        }

        public string LounchHuddlyIQ(string cmdFile, string arg)
        {
            ProcessStartInfo start = new ProcessStartInfo();
            start.FileName = cmdFile;
            start.Arguments = arg;
            start.CreateNoWindow = true;
            // Shell execution must be off for standard output to be redirected.
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;

            Process proc = new Process();
            proc.StartInfo = start;
            proc.Start();
            // ReadToEnd blocks until the batch closes its output, so every caller waits for it.
            return proc.StandardOutput.ReadToEnd();
        }

        #region private functions
        /// <summary>
        /// The text argument is ignored, and the launch output is discarded.
        /// </summary>
        private void OnStartHuddly(string str)
        {
            Crestron.Net.Utils.DbgTrace.TraceAlways("Huddly: Lounching cmd:{0} arg:{1}", cmdFile, arg_peopleCount);

            LounchHuddlyIQ(cmdFile, arg_peopleCount);

        }

        #endregion
    }
}
