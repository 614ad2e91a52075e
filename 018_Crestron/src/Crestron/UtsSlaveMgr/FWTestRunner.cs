/*
 * A firmware test slave that logs every digital, analog and serial join the firmware sends it and
 * otherwise ignores them. The one action is on the test runner script serial join: the text
 * "Project" makes it pulse the show-project digital back through the IPC server as the test runner
 * slave.
 */
using System;

using Crestron.Net.Utils;
namespace Crestron.UtsSlaveMgr
{
    class FWTestRunner : SlaveServerBase
    {
        public FWTestRunner(IpcServer ipcServer, MainWindow mainWindow, SlaveType type)
            : base(ipcServer, mainWindow, type)
        {
        }

        /// <summary>
        /// No setup is needed, because this slave holds no connection or timers of its own.
        /// </summary>
        public override void Initialize()
        {
            //Do nothing for this slave
        }


        public override void SendDigital(int iJoin, int iValue)
        {
            try
            {
                DbgTrace.TraceAlways("FWTestRunner: Firmware Digital Join {0}, value={1}", iJoin, iValue);
                // Only the rising edge (value 1) is looked at; a release (0) is logged and
                // dropped.
                if (iValue == 1)
                {
                    Digital dValue = (Digital)iJoin;
                    switch (dValue)
                    {
                        case Digital.HDCS_SHOW_PROJECT:
                            //Show Project
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Exception FWTestRunner-SendDigital, err={0}", ex.Message);
            }
        }

        public override void SendAnalog(int iJoin, int iValue)
        {
            try
            {
                DbgTrace.TraceAlways("FWTestRunner: Firmware Analog Join {0}, value={1}", iJoin, iValue);
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Exception FWTestRunner-SendAnalog, err={0}", ex.Message);
            }
        }

        public override void SendSerial(int iJoin, string str)
        {
            try
            {
                DbgTrace.TraceAlways("FWTestRunner: Firmware Serial Join {0}, value={1}", iJoin, str);
                Serial sJoin = (Serial)iJoin;
                // String.Compare here is case-sensitive, so "project" or "PROJECT" does not start
                // the test.
                if ((sJoin == Serial.HDCS_FW_TEST_RUNNER_SCRIPT) && (String.Compare("Project", str) == 0))
                {
                    //Start Wizard project open test
                    m_ipcServer.OnDigitalSlave(Digital.HDCS_SHOW_PROJECT, 1, SlaveType.FWTestRunner, null);
                    // Sending 1 and then 0 makes a press-and-release pulse, so the receiver sees a
                    // fresh rising edge on every request.
                    m_ipcServer.OnDigitalSlave(Digital.HDCS_SHOW_PROJECT, 0, SlaveType.FWTestRunner, null);
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Exception FWTestRunner-SendSerial, err={0}", ex.Message);
            }
        }
    }
}
