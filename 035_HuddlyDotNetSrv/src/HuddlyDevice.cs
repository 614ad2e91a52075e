/*
 * Watches for Huddly cameras through the Huddly SDK and turns connection changes and people-count
 * detections into string messages sent through DetectionEvent. StartMonitoring builds a service
 * provider with logging and USB and IP device monitors, hooks the connect and disconnect handlers,
 * then blocks on a shared ManualResetEvent until StopMonitoring sets it. A connected device not
 * named "Huddly Canvas" becomes the current device; if reading its details throws, a one-shot
 * 60-second timer retries through GetDeviceInfo. StartDetections runs a background loop that
 * reports person and head counts, and StopDetections cancels it. All state is static and shared by
 * every caller.
 */
using log4net;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Huddly.Sdk;
using Huddly.Sdk.Detectors;
using Huddly.Sdk.Models;
using System;
using System.Diagnostics;
using System.Threading;
using System.Timers;
using System.Threading.Tasks;
using System.Linq;


namespace HuddlyDotNetSrv
{
    public class HuddlyDevice
    {
       //---------------------------------------------------------------------------------------------
        // ManualResetEvent instances signal completion.
        static ManualResetEvent mre = new ManualResetEvent(false);
        //---------------------------------------------------------------------------------------------
        public static DeviceState           devState = new DeviceState();
        /// <summary>
        /// The current device, returned by GetConnectedDevice and used by StartDetections; set when
        /// a device not named "Huddly Canvas" connects or is read again by GetDeviceInfo, and
        /// cleared when a device whose id lacks the "Huddly_Canvas" prefix disconnects.
        /// </summary>
        private static IDevice              mDevice = null;
        public static string  m_strSetup          = "";
        public static string  m_strAutoFrame      = "";
        public static string  m_strAutoZoomMode   = "";
        /// <summary>
        /// Must be exactly "true" for StartDetections to start counting; any other text, including
        /// empty, leaves counting off.
        /// </summary>
        public static string  m_strCountingEnable = "";
        /// <summary>
        /// Exactly "false" selects DetectorMode.Unset in ConsumeDetections; every other value,
        /// including empty, selects DetectorMode.PeopleCount.
        /// </summary>
        public static string  m_strCountingMode   = "";
        public static int m_iThrottle = 1;
        public delegate void DetectionEventHandler(string message);
        /// <summary>
        /// Subscribers receive plain status text as well as serialized device info and count
        /// messages; with no subscriber the invocations do nothing.
        /// </summary>
        public static event DetectionEventHandler? DetectionEvent;

        /// <summary>
        /// One-shot retry timer, replaced each time CreateDeviceInfoTimer runs.
        /// </summary>
        static System.Timers.Timer DeviceInfoTimer = null;
        /// <summary>
        /// Last device reported by a connect event, stored even when reading its details fails so
        /// the retry timer still has a device to query.
        /// </summary>
        static IDevice mDevice2 = null;
        static string mFWversion = "";
        /// <summary>
        /// Polled by the detection loop after each batch; cleared when monitoring starts, set by
        /// StopMonitoring and again when StartMonitoring's wait ends.
        /// </summary>
        private static bool m_bQuitCounting = false;
        /// <summary>
        /// Token source of the most recently started detection loop.
        /// </summary>
        private static CancellationTokenSource? m_cts = null;
        /// <summary>
        /// Shared counter from which each detection loop takes its own number.
        /// </summary>
        private static int DeivceCount = 0;


        public static IDevice GetConnectedDevice()
        {
            return mDevice;
        }
        //---------------------------------------------------------------------------------------------
        private static void RaiseDetectionEvent(string str) 
        {
            DetectionEvent?.Invoke(str);
        }

        //---------------------------------------------------------------------------------------------
        public static async Task StartMonitoring()
        {
            try
            {
                // Reset first so that a StopMonitoring call left over from an earlier run does not
                // make the wait below return at once.
                mre.Reset();
                RaiseDetectionEvent("Start monitoring...");
                // Both the provider and the SDK are disposed when this method leaves its scope
                // after the wait, which ends device monitoring.
                using var sp = SetupServiceProvider();
                using var huddlySdk = sp.GetRequiredService<ISdk>();
                // Handlers are attached before monitoring begins so devices reported by the SDK
                // reach them.
                AttachEventHandlers(huddlySdk);
                m_bQuitCounting = false;
                await huddlySdk.StartMonitoring();
                // Blocks the calling thread, not just this task, until StopMonitoring sets the
                // event.
                mre.WaitOne();
                // Tells any running detection loop to stop now that monitoring has ended.
                m_bQuitCounting = true;
            }
            catch (Exception ex)
            {
                CSaveMessages.Log("[StartMonitoring]  Exception caught, error msg:" + ex.Message);
            }

        }
        //---------------------------------------------------------------------------------------------
        public static void StopMonitoring()
        {
            try
            {

                RaiseDetectionEvent("Stop monitoring...");
                // The flag is set before the wait is released so the detection loop sees it on its
                // next batch.
                m_bQuitCounting = true;
                mre.Set();

            }
            catch (Exception ex)
            {
                CSaveMessages.Log("[StopMonitoring]  Exception caught, error msg:" + ex.Message);
            }

        }

        //---------------------------------------------------------------------------------------------
        static ServiceProvider SetupServiceProvider()
        {

            var services = new ServiceCollection();
            try
            {

                // Logs go to the console and to log4net configured from log4net.config, with
                // everything from Trace level up kept.
                services.AddLogging(builder =>
                {
                    builder.ClearProviders();
                    builder.AddConsole();
                    builder.AddLog4Net("log4net.config");
                    builder.SetMinimumLevel(LogLevel.Trace);
                });

                // Both monitors are registered, so USB and network cameras raise the same connect
                // and disconnect events.
                services.AddHuddlySdk(configure =>
                {
                    configure.UseUsbDeviceMonitor();
                    configure.UseIpDeviceMonitor();
                });
            }
            catch (Exception ex)
            {
                CSaveMessages.Log("[SetupServiceProvider]  Exception caught, error msg:" + ex.Message);

            }
            // The provider is built even if registration threw; a later GetRequiredService failure
            // is then caught in StartMonitoring.
            return services.BuildServiceProvider();



        }
        //---------------------------------------------------------------------------------------------

        private static void AttachEventHandlers(ISdk huddlySdk)
        {

            try
            {

                huddlySdk.DeviceConnected += HandleDeviceConnected;
                huddlySdk.DeviceDisconnected += HandleDeviceDisconnected;
            }
            catch (Exception ex)
            {
                CSaveMessages.Log("[AttachEventHandlers]  Exception caught, error msg:" + ex.Message);

            }
        }
        //---------------------------------------------------------------------------------------------
        private static void HandleDeviceDisconnected(object sender, Huddly.Sdk.Models.DeviceConnectionChangeEventArgs e)
        {


            try
            {
                string strInfo = e.Device.Serial.ToString() + " " + e.Device.Manufacturer.ToString() + " " + e.Device.Model.ToString() + " " + e.Device.ConnectionState.ToString() + " " + e.Device.Id.ToString();
                CSaveMessages.Log("[HandleDeviceDisconnected] disconnect camera object:" + strInfo);

                // Ids starting with "Huddly_Canvas" are only logged and the current device and
                // state are kept; any other id clears mDevice and resets devState, so
                // GetConnectedDevice returns null until the next connect.
                if (e.Device.Id.StartsWith("Huddly_Canvas"))
                {
                    CSaveMessages.Log("[HandleDeviceDisconnected] Huddly_Canvas is disconnected:");
                }
                else
                {
                    mDevice = null;
                    CSaveMessages.Log("Device \n   " + e.Device.Id + " is disconnected");
                    devState.Init();
                }
            }
            catch (Exception ex)
            {
                CSaveMessages.Log("[HandleDeviceDisconnected]  Exception caught, error msg:" + ex.Message);
            }

        }

        //---------------------------------------------------------------------------------------------
        private static void CreateDeviceInfoTimer()
        {
            try
            {
                // The previous timer is stopped and disposed first so at most one pending retry
                // exists.
                StopDeviceInfoTimer();

                DeviceInfoTimer = new System.Timers.Timer(60 * 1000); // 60 seconds
                // AutoReset false makes the timer fire once, 60 seconds after Start; further
                // retries come from calling CreateDeviceInfoTimer again.
                DeviceInfoTimer.AutoReset = false;
                DeviceInfoTimer.Elapsed += m_DeviceInfoTimer_Elapsed;
                DeviceInfoTimer.Start();
            }
            catch (Exception ex)
            {
                CSaveMessages.Log("[CreateDeviceInfoTimer]  Exception caught, error msg:" + ex.Message);
            }

        }

        //------------------------------------------------------------------------------------------------
        private static void StopDeviceInfoTimer()
        {
            try
            {

                if (DeviceInfoTimer != null)
                {
                    DeviceInfoTimer.Stop();
                    DeviceInfoTimer.Dispose();
                }
            }
            catch (Exception ex)
            {
                CSaveMessages.Log("[KillDeviceInfoTimer]  Exception caught, error msg:" + ex.Message);
            }

        }
        //-----------------------------------------------------------------------------------------------
        private static async void m_DeviceInfoTimer_Elapsed(object? sender, ElapsedEventArgs e)
        {

            try
            {
                var firmwareVersion = mDevice2.GetFirmwareVersion();
                // A null result schedules another 60-second attempt; otherwise the device details
                // are read again.
                if (firmwareVersion == null)
                {
                    CreateDeviceInfoTimer();
                }
                else
                {
                    // GetDeviceInfo is async void, so this call does not wait for it and its
                    // exceptions are logged inside it rather than here.
                    GetDeviceInfo();
                    CSaveMessages.Log("[m_DeviceInfoTimer_Elapser]  getting the version");

                }
            }
            catch (Exception ex)
            {
                CSaveMessages.Log("[m_DeviceInfoTimer_Elapsed]  Exception caught, error msg:" + ex.Message);
            }

        }
        //-----------------------------------------------------------------------------------------------
        private static async void GetDeviceInfo()
        {
            string strInfo = "";

            try
            {
                CSaveMessages.Log($"[GetDeviceInfo] receive camera object:{mDevice2.ConnectionState}");
                var nameResult = await mDevice2.GetName();
                // A failed name lookup falls back to "Unknown", which takes the branch that makes
                // the device current.
                string strName = (nameResult.IsSuccess) ? nameResult.Value : "Unknown";
                var fw = (await mDevice2.GetFirmwareVersion()).Value;
                strInfo = mDevice2.Serial.ToString() + " " + mDevice2.Manufacturer.ToString() + " " + mDevice2.Model.ToString() + " " + strName + "  " + mDevice2.ConnectionState.ToString() + " " + mDevice2.Id.ToString();

                CSaveMessages.Log("[GetDeviceInfo] receive camera object:" + strInfo);

                // Filtering here is by device name, while the disconnect handler filters by id
                // prefix.
                if (strName == "Huddly Canvas")
                {
                }
                else
                {
                    mDevice = mDevice2;
                    // Three messages go out in this order: a text summary, the serialized info
                    // object and the serialized supported features.
                    RaiseDetectionEvent(await DeviceInfo.GetDeviceInfoString(mDevice2));
                    RaiseDetectionEvent((await DeviceInfo.GetDeviceInfoObject(mDevice2)).SerializeToString());
                    RaiseDetectionEvent((await DeviceInfo.FindSupportedFeatures(mDevice2)).SerializeToString());

       

                    CSaveMessages.Log("[GetDeviceInfo] end of the method ");
                }


            }
            catch (Exception ex)
            {
                CSaveMessages.Log("[GetDeviceInfo]  Exception caught, error msg:" + ex.Message);

            }

        }
        //-----------------------------------------------------------------------------------------------
        private static async void HandleDeviceConnected(object sender, Huddly.Sdk.Models.DeviceConnectionChangeEventArgs e)
        {

            string strInfo = "";
            try
            {
                // Stored before any await so that the retry timer has a device even if a later
                // step throws.
                mDevice2 = e.Device;
                var nameResult = await e.Device.GetName();
                string strName = (nameResult.IsSuccess) ? nameResult.Value : "Unknown";
                var fw = await e.Device.GetFirmwareVersion();
                string strFWversion = fw.Value.ToString(FirmwareStringFormat.FullPacketIdAndDescription);
                strInfo = e.Device.Serial.ToString() + " " + e.Device.Manufacturer.ToString() + " " + e.Device.Model.ToString() + " " + strName + " " + strFWversion + " " + e.Device.ConnectionState.ToString() + " " + e.Device.Id.ToString();

                CSaveMessages.Log("[HandleDeviceConnected] receive camera object:" + strInfo);

                if (strName == "Huddly Canvas")
                {
                }
                else
                {
                    mDevice = e.Device;
                    RaiseDetectionEvent(await DeviceInfo.GetDeviceInfoString(e.Device));
                    RaiseDetectionEvent((await DeviceInfo.GetDeviceInfoObject(e.Device)).SerializeToString());
                    RaiseDetectionEvent((await DeviceInfo.FindSupportedFeatures(e.Device)).SerializeToString());

                }
            }
            catch (Exception ex)
            {
                CSaveMessages.Log("[HandleDeviceConnected][GetDeviceInfoString] get support Exception caught, error msg:" + ex.Message);
                // Any exception from reading the name, firmware or device info, or from raising
                // the three messages, lands here and schedules a retry of GetDeviceInfo in 60
                // seconds.
                CreateDeviceInfoTimer();

            }
        }

        //-----------------------------------------------------------------------------------------------
        public static void StartDetections()
        {
            try
            {
                CSaveMessages.Log("[StartDetections] IN");
                // Counting starts only with the setting exactly "true" and a current device;
                // otherwise only the log line is written.
                if ((m_strCountingEnable == "true") && (mDevice != null))
                {
                    // A new source is made on each call and replaces the stored one, so
                    // StopDetections cancels only the loop started last.
                    m_cts = new CancellationTokenSource();

                    // The returned task is not awaited; ConsumeDetections itself starts the real
                    // loop on another task and logs its own errors.
                    var tsk = Task.Run(() =>
                    {
                        return ConsumeDetections(mDevice, m_cts);
                    });
                    CSaveMessages.Log("[StartDetections] People counting is started, CountingEnable:" + m_strCountingEnable);
                }
                else
                {
                    CSaveMessages.Log("[StartDetections] People counting is not started, CountingEnable:" + m_strCountingEnable);
                }
                CSaveMessages.Log("[StartDetections] OUT");
            }
            catch (Exception ex)
            {
                CSaveMessages.Log("[StartDetections]  Exception caught, error msg:" + ex.Message);

            }

        }
        //---------------------------------------------------------------------------
        public static void StopDetections()
        {
            try
            {
                CSaveMessages.Log("[StopDetections] IN");
                if (m_cts != null)
                {
                    // Cancel the task
                    m_cts.Cancel();
                    // The pause gives the loop time to see the cancellation and dispose its
                    // detector; this method does not wait for the loop to finish.
                    Thread.Sleep(500);
                }
                CSaveMessages.Log("[StopDetections] OUT");
            }
            catch (Exception ex)
            {
                CSaveMessages.Log("[StopDetections]  Exception caught, error msg:" + ex.Message);

            }

        }
        //--------------------------------------------------------------------------
         private static async Task ConsumeDetections(IDevice device, CancellationTokenSource cts)
        {
            var tsk = Task.Run(async () =>
            {
                CSaveMessages.Log($"[ConsumeDetections] Starting detections");
                
                var deviceNbr = DeivceCount;
                DeivceCount++;
                int iCount = 0;
                // Always true here, so any change in either count triggers a report.
                bool bSendWhenChange = true;
                // Starting at -1 makes the first batch always differ, since counts are never
                // negative, so it is always reported.
                int iPrevPerson = -1;
                int iPrevHead = -1;
         
                var options = DetectorOptions.DefaultFor(device);
                options.Mode = (m_strCountingMode == "false") ? DetectorMode.Unset : DetectorMode.PeopleCount;
                // GetValueOrThrow throws when no detector can be obtained; that happens before the
                // try blocks, so no detector is disposed in that case.
                var detector = (await device.GetDetector(options)).GetValueOrThrow();

                try
                {
                    CSaveMessages.Log($"[ConsumeDetections] Running detections '{options.Mode}': No detections yet!");

                    try
                    {
                        Stopwatch stopwatch = new Stopwatch();
                     
                        stopwatch.Start();
                        SrvSlvMsg msg = new SrvSlvMsg();
                        int iElapsed = 0;
      

                        // Cancelling the token ends this enumeration with an
                        // OperationCanceledException, which the catch below swallows.
                        await foreach (var detections in detector.GetDetections(cts.Token))
                        {
                            var iPerson = detections.Count(detection => detection.Label == "person");
                            var iHead = detections.Count(detection => detection.Label == "head");
                            // iCount is the batch number, wrapping from 30000 back to 1, and is
                            // what goes out as "PeopleCount"; the person and head counts go in
                            // their own items.
                            iCount++;
                            if (iCount > 30000)
                            {
                                iCount = 1;
                            }
                            // Whole seconds since the last report, rounded, so 299.6 seconds
                            // already counts as 300.
                            iElapsed = (int)(Math.Round(stopwatch.Elapsed.TotalSeconds));

                           // A batch is reported when either count differs from the last report or
                           // more than 300 seconds have passed; for example, 2 persons and 2 heads
                           // unchanged at 120 seconds sends nothing, but the same counts at 301
                           // seconds are sent.
                           if ((bSendWhenChange && ((iPrevPerson != iPerson) || (iPrevHead != iHead))) ||(iElapsed>300))
                               {
                                iPrevPerson = iPerson;
                                iPrevHead = iHead;
                     
                                // Stopping before reading the items and restarting afterwards
                                // makes ElapsedTime measure the gap between two reports.
                                stopwatch.Stop();
                                msg.AddItem("PeopleCount", iCount.ToString());
                                msg.AddItem("ElapsedTime", iElapsed.ToString());
                                msg.AddItem("PeopleCountPerson", iPerson.ToString());
                                msg.AddItem("PeopleCountHead", iHead.ToString());
                                DetectionEvent?.Invoke(msg.SerializeToString());
                                // The message object is reused for each report, so it is cleared
                                // after every send.
                                msg.RemoveAll();
                                stopwatch.Restart();
                            }
                            // The quit flag is only checked once a batch arrives, so a stop takes
                            // effect at the next detection batch.
                            if (m_bQuitCounting == true)
                            {
                                break;
                            }
                        }

                    }
                    catch (OperationCanceledException)
                    {
                        // Expected when the task is canceled
                    }
                    catch (Exception ex)
                    {

                        CSaveMessages.Log("[ConsumeDetections] Latest Exception: " + ex.GetType().Name + ":" + ex.Message);
                    }
                    await detector.DisposeAsync();
                    CSaveMessages.Log($"[ConsumeDetections] Detections '{options.Mode}' complete!");
                }
                finally
                {
                    // Disposes the detector when the code above throws before reaching its own
                    // dispose call.
                    if (detector != null)
                    {
                        await detector.DisposeAsync();
                    }
                }
            });
        }
    }
}
