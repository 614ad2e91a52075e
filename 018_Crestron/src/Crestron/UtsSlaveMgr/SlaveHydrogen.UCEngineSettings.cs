/*
 * Turns a changed device's UC engine settings into digital and analog update events for whatever
 * handlers are subscribed. Each enabled-or-disabled flag raises one of two signal numbers, pulsed
 * with value 1. The reboot frequency goes out as an analog value. Any error is caught and traced,
 * and a closing trace is always written.
 */
using System;
using System.Management.Automation;
using Crestron.Net.Utils;
using Crestron.Device;
using Crestron.Device.Models;

namespace Crestron.UtsSlaveMgr
{
    partial class SlaveHydrogen : SlaveServerBase
    {

        /// <summary>
        /// Raises one event per setting that has a value. A setting that is neither true nor false,
        /// or a reboot frequency that is null, is skipped.
        /// </summary>
        protected void UCEngineSettingsChange(Crestron.Device.Models.Device changeDevice)
        {
            try
            {
                if (HydrogenDeviceDigital != null)
                {
                    // On and off use separate signal numbers instead of one signal carrying the
                    // state, so the receiver tells them apart by number.
                    if (changeDevice.UCEngine.IsWindowsUpdateEnabled == true)
                    {
                        DbgTrace.TraceAlways("Hydrogen UCEngine Settings set WindowsUpdateEnabled to On.");
                        if (HydrogenDeviceDigital != null)
                        {
                            HydrogenDeviceDigital(this, new HydrogenDeviceDigitalgUpdateEventArgs(27737, 1));
                        }
                    }
                    else if (changeDevice.UCEngine.IsWindowsUpdateEnabled == false)
                    {
                        DbgTrace.TraceAlways("Hydrogen UCEngine Settings set WindowsUpdateEnabled to off.");
                        if (HydrogenDeviceDigital != null)
                        {
                            HydrogenDeviceDigital(this, new HydrogenDeviceDigitalgUpdateEventArgs(27736, 1));
                        }
                    }

                    // Follows the same two-signal pattern as the update flag, with its own pair of
                    // numbers.
                    if (changeDevice.UCEngine.IsLogitechSyncEnabled == true)
                    {
                        DbgTrace.TraceAlways("Hydrogen UCEngine Settings set LogitechSyncEnabled to On.");
                        if (HydrogenDeviceDigital != null)
                        {
                            HydrogenDeviceDigital(this, new HydrogenDeviceDigitalgUpdateEventArgs(27738, 1));
                        }
                    }
                    else if (changeDevice.UCEngine.IsLogitechSyncEnabled == false)
                    {
                        DbgTrace.TraceAlways("Hydrogen UCEngine Settings set LogitechSyncEnabledto Off.");
                        if (HydrogenDeviceDigital != null)
                        {
                            HydrogenDeviceDigital(this, new HydrogenDeviceDigitalgUpdateEventArgs(27739, 1));
                        }
                    }
                }

                // Checked apart from the digital handler, so the reboot frequency is still sent
                // when only the analog event has subscribers.
                if (HydrogenDeviceAnalog != null)
                { 
                    if (changeDevice.UCEngine.RebootFrequency != null)
                    {
                        DbgTrace.TraceAlways("Hydrogen UCEngine Settings RebootFrequency.");
                        if (HydrogenDeviceAnalog != null)
                        {
                            // The value is passed unchanged: a frequency of 24 goes out as analog
                            // value 24.
                            int number = changeDevice.UCEngine.RebootFrequency.Value;
                            HydrogenDeviceAnalog(this, new HydrogenDeviceAnalogUpdateEventArgs(27703, number));
                        }
                    }
                }

            }
            catch (Exception ex)
            {

                // Any exception, such as a null UCEngine, stops the remaining events. It is logged
                // by message only and not rethrown.
                DbgTrace.TraceAlways("Exception on call UCEngineSettingsChange ex=" + ex.Message);

            }
            // Runs after both success and a caught exception.
            DbgTrace.TraceAlways("Finish processing Hydrogen UCEngine Settings changes.");
        }
    }
}
