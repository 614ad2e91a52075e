using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using Crestron.Utilities.Models.ObjectComponents.ChildDevices;
using Newtonsoft.Json;
using System.Timers;
using UcUSBManager.IPC;

namespace UcUSBManager
{
    public class USBDeviceWatcher
    {
        /// <summary>
        /// The list reported to the host. This class only appends to it, so entries stay in
        /// first-seen order and disconnected devices remain with Connected false.
        /// </summary>
        List<USBDevice> finalList = new List<USBDevice>();
        /// <summary>
        /// The catalogue from Devices.json, replaced as a whole by FromJSON. It stays empty when
        /// the file is not read, and then no device matches.
        /// </summary>
        List<USBDevice> CrestronUSBs = new List<USBDevice>();
        private Form1 _parent;
        private string _strCRESTRON_LOGS = string.Empty;
        private string _strCRESTRON_ROOT = System.Environment.GetEnvironmentVariable("CRESTRON_ROOT");
        private string _strCRESTRON_FIRMWARE = string.Empty;
        /// <summary>
        /// Static, so one debounce timer is shared by all instances. Each WMI event replaces it.
        /// </summary>
        private static System.Timers.Timer _debounceTimer = null;
        /// <summary>
        /// Set on WMI event threads and read on the timer thread. The last event before the timer
        /// fires decides which flag is set.
        /// </summary>
        private bool _usbInsertPending = false;
        private bool _usbRemovePening = false;
        /// <summary>
        /// Maps an app path to the process last started for it. It is read and updated under two
        /// different locks.
        /// </summary>
        private Dictionary<string, Process> launchedDeviceApps = new Dictionary<string, Process>();
        private ManagementEventWatcher _insertWatcher;
        private ManagementEventWatcher _removeWatcher;
        /// <summary>
        /// Each lock guards one method, and all of them are static. Calls to the same method are
        /// serialized across instances, but two different methods can still touch finalList at the
        /// same time.
        /// </summary>
        private static object GetVersionLock = new object();
        private static object GetFinalListLock = new object();
        private static object FromJSONLock = new object();
        private static object FinalUSBConnectionListLock = new object();
        private static object StartDeviceAppLock = new object();
        private static object CheckLaunchedAppStatusLock = new object();
        private static object GetLocalCrestronUSBsLock = new object();
        private static object TransportDeviceListLock = new object();
        private static object DeviceChangeLock = new object();
        private static object ParseJSONDevicesLock = new object();

        /// <summary>
        /// Constructor of class USBDeviceWatcher
        /// </summary>
        /// <param name="parent"></param>
        public USBDeviceWatcher(Form1 parent)
        {
            try
            {
                this._parent = parent;
            }
            catch (Exception)
            {
                Log(Thread.CurrentThread.ManagedThreadId.ToString(), "[USBDeviceWatcher] constructor failed");
            }
        }

        /// <summary>
        /// Initialization function that will get called by the request response queue
        /// </summary>
        public void initialization()
        {
            try
            {
                //log the start of the initialization
                Log(Thread.CurrentThread.ManagedThreadId.ToString(), "[USBDeviceWatcher][initialization] Started Application");
                Log(Thread.CurrentThread.ManagedThreadId.ToString(), "[USBDeviceWatcher][initialization] Requesting the devices from Windows");

                //grab the enviroment variables
                this._strCRESTRON_FIRMWARE = Environment.GetEnvironmentVariable("CRESTRON_FIRMWARE");

                //log the enviroment variables
                Log(Thread.CurrentThread.ManagedThreadId.ToString(), "[USDevicer][initialization] Enviroment variables extracted...");
                Log(Thread.CurrentThread.ManagedThreadId.ToString(), $"[USDevicer][initialization] Enviroment variables paths:");
                Log(Thread.CurrentThread.ManagedThreadId.ToString(), $"[USBDeviceWatcher][initialization] CRESTRON_LOGS: {_strCRESTRON_LOGS}");
                Log(Thread.CurrentThread.ManagedThreadId.ToString(), $"[USBDeviceWatcher][initialization] CRESTRON_ROOT: {_strCRESTRON_ROOT}");
                Log(Thread.CurrentThread.ManagedThreadId.ToString(), $"[USBDeviceWatcher][initialization] CRESTRON_FIRMWARE: {_strCRESTRON_FIRMWARE}");

                //Match what Windows gave us with what's listed in Devices.json
                this.FromJSON(_strCRESTRON_ROOT);

                //Watchers initialized
                //Refreshing devices
                //Register inserting watcher
                this.RegisterInsertWatcher();
                //Register removing watcher
                this.RegisterremoveWatcher();

                //Creates a finalList of all matched devices
                this.getFinalList();
                // The first list is sent even when it is empty.
                if (this.DeviceChange(this.finalList))
                {
                    Log(Thread.CurrentThread.ManagedThreadId.ToString(), "[USBDeviceWatcher][initialization] child devices have been sent");
                }
                else
                {
                    Log(Thread.CurrentThread.ManagedThreadId.ToString(), "[USBDeviceWatcher][initialization] child devices failed to send");
                }

                Log(Thread.CurrentThread.ManagedThreadId.ToString(), "[USBDeviceWatcher][initialization] Starting USBDeviceWatcher done init");
            }
            catch (Exception ex)
            {
                Log(Thread.CurrentThread.ManagedThreadId.ToString(), $"[USBDeviceWatcher] failed Exception= {ex.StackTrace.ToString()}");
            }
        }

        /// <summary>
        /// Initializes debounce timer
        /// </summary>
        public bool timerINIT()
        {
            try
            {
                Log(Thread.CurrentThread.ManagedThreadId.ToString(), "[USBDeviceWatcher][timerINIT] Started...");
                //Debounce event, reset timer every event
                if(_debounceTimer != null)
                {
                    // The previous timer is stopped and unhooked so that only the latest one
                    // triggers a refresh.
                    _debounceTimer.Stop();
                    _debounceTimer.Elapsed -= OnDebounceElapsed;
                    _debounceTimer = null;
                }
                // The timer fires once, 1000 ms after it is created, and every WMI event replaces
                // it. The refresh therefore runs one second after the last event in a burst:
                // events at 0 s, 0.4 s and 0.9 s give a single refresh at about 1.9 s.
                _debounceTimer = new System.Timers.Timer(1000) { AutoReset = false };
                _debounceTimer.Elapsed += OnDebounceElapsed;
                _debounceTimer.Start();
                Log(Thread.CurrentThread.ManagedThreadId.ToString(), "[USBDeviceWatcher][timerINIT] Finished");
                return true;
            }
            catch (Exception ex)
            {
                Log(Thread.CurrentThread.ManagedThreadId.ToString(), $"[USBDeviceWatcher] Debounce timer failed ex: {ex.StackTrace.ToString()}");
                return false;
            }
        }
        /// <summary>
        /// This Method Registers the Insert watcher
        /// </summary>
        private void RegisterInsertWatcher()
        {
            try
            {
                Log(Thread.CurrentThread.ManagedThreadId.ToString(), "[USBDeviceWatcher][RegisterInsertWatcher] Started");
                Log(Thread.CurrentThread.ManagedThreadId.ToString(), $"[USBDeviceWatcher][RegisterInsertWatcher]Watcher for insertion event, starts manager when called");

                //Governs which namespace the management object lives in
                ManagementScope scope = new ManagementScope(@"root\CIMV2");
                //Grant admin privileges to the calling process
                scope.Options.EnablePrivileges = true;

                //defines a WMI query that listens for device insert events (which are MSFT created objects under Win 32 namespace)
                //the WQL query means that WMI Listen for the 
                //creation of class __InstanceCreationEvent
                //within the interval of the class object
                //WMI will check every second for new instances of Win32_USBHub.
                //it will check if the TargetInstance (device instance) is related to A WIN32 USB hub
                WqlEventQuery query = new WqlEventQuery()
                {
                    EventClassName = "__InstanceCreationEvent",
                    WithinInterval = TimeSpan.FromSeconds(1),
                    Condition = @"TargetInstance ISA 'Win32_USBHub'"
                };

                //create the watcher and handling events
                _insertWatcher = new ManagementEventWatcher(scope, query);
                _insertWatcher.EventArrived += new EventArrivedEventHandler((s, e) =>
                {
                    // "start" and "remove" must match the literals tested in OnUSBChanged. Any
                    // other value leaves the flags as they are but still restarts the timer.
                    OnUSBChanged("start");
                });
                _insertWatcher.Start();

            }
            catch (Exception ex)
            {
                Log(Thread.CurrentThread.ManagedThreadId.ToString(), $"[USBDeviceWatcher] Insert Watcher Failed ex: {ex.StackTrace.ToString()}");
            }
        }

        /// <summary>
        /// This method registers the remove watcher
        /// </summary>
        private void RegisterremoveWatcher()
        {
            try
            {
                Log(Thread.CurrentThread.ManagedThreadId.ToString(), "[USBDeviceWatcher][RegisterremoveWatcher] Started");
                Log(Thread.CurrentThread.ManagedThreadId.ToString(), $"[USBDeviceWatcher][RegisterremoveWatcher]Watcher for removal event, starts manager when called");

                //Governs which namespace the management object lives in
                ManagementScope scope = new ManagementScope(@"root\CIMV2");
                //Grant admin privileges to the calling process
                scope.Options.EnablePrivileges = true;

                //defines a WMI query that listens for device remove events (which are MSFT created objects under Win 32 namespace)
                //the WQL query means that WMI Listen for the 
                //creation of class __InstanceDeletionEvent
                //within the interval of the class object
                //WMI will check every second for new instances of Win32_USBHub.
                //it will check if the TargetInstance (device instance) is related to A WIN32 USB hub
                WqlEventQuery query = new WqlEventQuery()
                {
                    EventClassName = "__InstanceDeletionEvent",
                    WithinInterval = TimeSpan.FromSeconds(1),
                    Condition = @"TargetInstance ISA 'Win32_USBHub'"
                };

                //create the watcher and handling events
                _removeWatcher = new ManagementEventWatcher(scope, query);
                _removeWatcher.EventArrived += new EventArrivedEventHandler((s, e) =>
                {
                    OnUSBChanged("remove");
                });
                _removeWatcher.Start();
            }
            catch (Exception ex)
            {
                Log(Thread.CurrentThread.ManagedThreadId.ToString(), $"[USBDeviceWatcher] Remove Watcher failed ex: {ex.StackTrace.ToString()}");
            }
        }

        /// <summary>
        /// This method should handle any changes once one of the watchers are triggered
        /// </summary>
        private void OnUSBChanged(string changeType)
        {
            try
            {

                Log(Thread.CurrentThread.ManagedThreadId.ToString(), "[USBDeviceWatcher][OnUSBChanged] Change Detected");
                Log(Thread.CurrentThread.ManagedThreadId.ToString(), "[USBDeviceWatcher][OnUSBChanged] Timer either gets initialized or reset based on an event");
                if (changeType == "start")
                {
                    this._usbInsertPending = true;
                    this._usbRemovePening = false;
                }
                else if (changeType == "remove")
                {
                    this._usbInsertPending = false;
                    this._usbRemovePening = true;
                }
                //initialize the debounce timer, every event needs to kill the previous one
                this.timerINIT();

            } catch (Exception ex) 
            {
                Log(Thread.CurrentThread.ManagedThreadId.ToString(), $"[USBDeviceWatcher][OnUSBChanged] exception = {ex.StackTrace.ToString()}");
            }
        }

        /// <summary>
        /// Method to handle the debounce timer change
        /// Only Reaction to an insert or a remove
        /// </summary>
        private void OnDebounceElapsed(object sender, ElapsedEventArgs e)
        {
                try
                {
                    Log(Thread.CurrentThread.ManagedThreadId.ToString(), "[USBDeviceWatcher][OnDebounceElapsed]  Start");
                    //Standard checks
                    if (_usbInsertPending || _usbRemovePening)
                    {
                        if (_usbInsertPending)
                        {
                            Log(Thread.CurrentThread.ManagedThreadId.ToString(), "[USBDeviceWatcher][OnDebounceElapsed] DEVICE INSERTED");
                        }
                        else
                        {
                            Log(Thread.CurrentThread.ManagedThreadId.ToString(), "[USBDeviceWatcher][OnDebounceElapsed] DEVICE REMOVED");
                        }

                        //reset the state of the debounce
                        _usbRemovePening = false;
                        _usbInsertPending = false;

                        //Get a new list of devices, a full refresh
                        this.parseJSONDevices();

                        //recheck the list
                        this.getFinalList();
                        //conditionally clean up device started apps
                        CheckLaunchedAppStatus();

                        Log(Thread.CurrentThread.ManagedThreadId.ToString(), $"[USBDeviceWatcher][OnDebounceElapsed] finalList size = {finalList.Count.ToString()}");
                        string finalStr = JsonConvert.SerializeObject(finalList, new JsonSerializerSettings()
                        {
                            NullValueHandling = NullValueHandling.Ignore,
                            MissingMemberHandling = MissingMemberHandling.Ignore
                        });
                        Log(Thread.CurrentThread.ManagedThreadId.ToString(), $"[USBDeviceWatcher][OnDebounceElapsed] finalList data = {finalStr}");

                        //let CH know about this change asynchronously
                        this.DeviceChange(finalList);
                    }

                }
                catch (Exception ex)
                {
                    Log(Thread.CurrentThread.ManagedThreadId.ToString(), $"[USBDeviceWatcher][OnDebounceElapsed] OnDebounceElapsed Method corrupted ex: {ex.Message.ToString()}");
                }
                Log(Thread.CurrentThread.ManagedThreadId.ToString(), "[USBDeviceWatcher][OnDebounceElapsed]  End");
            }

        /// <summary>
        /// Returns a list of current connectedDevices from windows to the .JSON
        /// </summary>
        public List<USBDevice> parseJSONDevices()
        {
            // Reads nothing from a file. It queries WMI for camera and image class entities and
            // returns a new list on each call, or null when the query throws.
            lock(ParseJSONDevicesLock)
            {
                Log(Thread.CurrentThread.ManagedThreadId.ToString(), "[USBDeviceWatcher][parseJSONDevices] Started...");
                Log(Thread.CurrentThread.ManagedThreadId.ToString(), "[USBDeviceWatcher][parseJSONDevices] Creates an empty list and adds any USBs connected to the system SELECT * FROM Win32_PnPEntity WHERE (PNPClass = 'Camera' OR PNPClass = 'Image')");

                List<USBDevice> localDevices = new List<USBDevice>();

                try
                {
                    //create a management object searcher that classifies cams or images as usb devices
                    ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity WHERE (PNPClass = 'Camera' OR PNPClass = 'Image')");
                    ManagementObjectCollection collection = searcher.Get();
                    //for each managment object create a variable out of it
                    foreach (ManagementObject device in collection)
                    {
                        //when a device is found get its property value and check it
                        if (device?.Properties?.Cast<PropertyData>()?.Any(p => p.Name == "DeviceID") == true)
                        {
                            //start capturing info and adding it to a usb object

                            //0. Make sure we have some data to work with
                            if (String.IsNullOrEmpty(device["DeviceID"]?.ToString()))
                            {
                                continue;
                            }

                            //1. Parse properties
                            string deviceID = device.GetPropertyValue("DeviceID") as string ?? "";
                            string caption = device.GetPropertyValue("Caption") as string ?? "Unknown";
                            string description = device.GetPropertyValue("Description") as string ?? "Unknown";
                            string status = device.GetPropertyValue("Status") as string ?? "Unknown";
                            string pnpId = device.GetPropertyValue("PNPDeviceID") as string ?? "Unknown";

                            //2. Extract serial id
                            string serialID = deviceID.Split(new[] { '\\' }).LastOrDefault() ?? "Unknown";

                            //3. Identify vid and pid
                            string vid = string.Empty;
                            string pid = string.Empty;
                            // Both IDs need exactly four hex digits each, in VID-then-PID order
                            // joined by '&'. Without a match VID and PID stay empty, and the
                            // device can match only a catalogue entry with empty IDs.
                            var pidVidMatch = Regex.Match(deviceID, @"VID_([0-9A-Fa-f]{4})&PID_([0-9A-Fa-f]{4})");
                            if (pidVidMatch.Success)
                            {
                                vid = pidVidMatch.Groups[1].Value;
                                pid = pidVidMatch.Groups[2].Value;
                            }

                            //4. Instantiate a new device
                            USBDevice device1 = new USBDevice
                            {
                                SID = serialID,
                                VID = vid,
                                PID = pid,
                                Connected = true,
                                Status = status,
                                Model = description,
                                DeviceType = caption,
                                DeviceName = caption,
                                PNPDeviceID = pnpId
                            };
                            if(device1 == null)
                            {
                                Log(Thread.CurrentThread.ManagedThreadId.ToString(), "[USBDeviceWatcher]----------Device is null ----------");
                            }
                            //5. Add the created device to the final device list
                            localDevices.Add(device1);
                        }
                    }
                    collection.Dispose();
                    return localDevices;
                }
                catch (Exception ex)
                {
                    Log(Thread.CurrentThread.ManagedThreadId.ToString(), $"Error loading devices in parseJSONDevices ex: {ex.StackTrace.ToString()}");
                    return null;
                }
                
            }
        }

        /// <summary>
        /// Deserializes JSON and creates List<USBDevice>
        /// </summary>
        public void FromJSON(string path)
        {
            // Reads <path>\Packages\Devices.json; a path of "C:\Root" gives
            // "C:\Root\Packages\Devices.json". A missing file or bad JSON is logged, and the
            // previous catalogue is kept.
            lock(FromJSONLock)
            { 
                try
                {
                    Log(Thread.CurrentThread.ManagedThreadId.ToString(), "[USBDeviceWatcher][FromJSON] Entering...");
                    Log(Thread.CurrentThread.ManagedThreadId.ToString(), "[USBDeviceWatcher][FromJSON] Creates a list of Crestron's USB devices (from Devices.json)");
                    //Path to Devices.JSON
                    if (_strCRESTRON_ROOT == string.Empty)
                    {
                        Log(Thread.CurrentThread.ManagedThreadId.ToString(), "[USBDeviceWatcher][FromJSON]CRESTRON_ROOT is null");
                    }
                    else
                    {
                        Log(Thread.CurrentThread.ManagedThreadId.ToString(), $"[USBDeviceWatcher][FromJSON] path ={path}");
                        string fullFileAndPath = path + @"\Packages\Devices.json";
                        Log(Thread.CurrentThread.ManagedThreadId.ToString(), $"[USBDeviceWatcher][FromJSON] FullFileandPath ={fullFileAndPath}");

                        var json = System.IO.File.ReadAllText(fullFileAndPath);
                        Log(Thread.CurrentThread.ManagedThreadId.ToString(), $"[USBDeviceWatcher][FromJSON] Devices.json: {json}");

                        var usbData = JsonConvert.DeserializeObject<USBDeviceWatcheroot>(json);
                        //assign list to crestron usbs
                        this.CrestronUSBs = usbData.USBDevices;
                    }
                    
                }
                catch (Exception ex)
                {
                    Log(Thread.CurrentThread.ManagedThreadId.ToString(), $"[USBDeviceWatcher][FromJSON] fromJSON failed ex: {ex.StackTrace.ToString()}");
                }
            }
        }

        /// <summary>
        /// Adds found USB devices to the final list
        /// </summary>
        public void finalUSBConnectionList()
        {
            // Runs in one of two modes. While finalList is empty, every matched device is taken as
            // is, the catalogue settings are copied onto it, its firmware is read and its app is
            // started. Once finalList has entries, existing entries only get their Connected flag
            // updated, and unseen devices are appended as new objects. Apps are started for each
            // newly added device. If the first pass finds nothing, finalList stays empty and the next
            // refresh takes the first mode again.
            lock(FinalUSBConnectionListLock)
            {
                try
                {
                    Log(Thread.CurrentThread.ManagedThreadId.ToString(), $"[USBDeviceWatcher][finalUSBConnectionList] Started finalList.Count = {finalList.Count}");
                    Log(Thread.CurrentThread.ManagedThreadId.ToString(), "[USBDeviceWatcher][finalUSBConnectionList] Creates final list of active Crestron devices.");
                    Log(Thread.CurrentThread.ManagedThreadId.ToString(), "[USBDeviceWatcher][finalUSBConnectionList] If a local device is recognized as Crestron's it gets added. ");
                    Log(Thread.CurrentThread.ManagedThreadId.ToString(), "[USBDeviceWatcher][finalUSBConnectionList] If said device gets disconnected, connected: false");
                    Log(Thread.CurrentThread.ManagedThreadId.ToString(), "[USBDeviceWatcher][finalUSBConnectionList] If said device gets reconnected, connected: true");

                    //Get a list of crestron subscribed usb devices
                    var connectedUSBs = this.getLocalCrestronUSBs();
                    Log(Thread.CurrentThread.ManagedThreadId.ToString(), $"[USBDeviceWatcher][finalUSBConnectionList] connectedUSBs.Count = {connectedUSBs.Count}");


                    Log(Thread.CurrentThread.ManagedThreadId.ToString(), $"[USBDeviceWatcher][finalUSBConnectionList] Matched Crestron Local Devices read...");

                    //if the final list is empty
                    if (finalList.Count == 0)
                    {
                        //then we're dealing with a first time connect, go through local devices and if they are Crestron then add them to the proper finalList
                        foreach (USBDevice device in connectedUSBs)
                        {
                            if (device != null) // Ensure the device is not null
                            {
                                // Fetch the matching device from the Crestron MSFT listings
                                var crestronUSBDevice = CrestronUSBs.FirstOrDefault(dev =>
                                    dev.VID.Equals(device.VID, StringComparison.OrdinalIgnoreCase) &&
                                    dev.PID.Equals(device.PID, StringComparison.OrdinalIgnoreCase)
                                );
                                //onboard the new local device add in the needed data
                                if (crestronUSBDevice != null)
                                {
                                    // Identity and state (SID, VID, PID, Status, Model) stay as
                                    // WMI reported them; name, app and version-check settings come
                                    // from the catalogue.
                                    device.Connected = true;
                                    device.DeviceName = crestronUSBDevice.DeviceName;
                                    device.DeviceType = crestronUSBDevice.DeviceType;
                                    device.DeviceApp = crestronUSBDevice.DeviceApp;
                                    device.VerChkCmd = crestronUSBDevice.VerChkCmd;
                                    device.VerChkCmdArg = crestronUSBDevice.VerChkCmdArg;
                                    device.VerChkDelay = crestronUSBDevice.VerChkDelay;
                                    device.VerChkPath = crestronUSBDevice.VerChkPath;
                                    device.DevicenameSerialJoin = crestronUSBDevice.DevicenameSerialJoin;
                                    device.DeviceVersionSerialJoin = crestronUSBDevice.DeviceVersionSerialJoin;
                                    // Runs under the list lock and sleeps for the device's
                                    // VerChkDelay first. Each matched device adds its delay to the
                                    // refresh: two devices with "2000" add at least four seconds.
                                    device.Firmware = getVersion(
                                        crestronUSBDevice.VerChkPath,
                                        crestronUSBDevice.VerChkCmd,
                                        crestronUSBDevice.VerChkCmdArg,
                                        crestronUSBDevice.VerChkDelay,
                                        crestronUSBDevice.DeviceName
                                        );
                                }
                                //fire off the device firmware checker
                                Log(Thread.CurrentThread.ManagedThreadId.ToString(), $"[USBDeviceWatcher][finalUSBConnectionList] getVersion passed.");
                                startDeviceApp(device.DeviceName, device.DeviceApp);
                                finalList.Add(device);
                                Log(Thread.CurrentThread.ManagedThreadId.ToString(), "[USBDeviceWatcher][finalUSBConnectionList] Local USB Device has been added to final list");
                            }
                        }
                    }
                    else
                    {
                        //the final list is not empty, ensure the objected properties are properly set for each device
                        foreach (USBDevice device in finalList)
                        {
                            //see if the device we're aware of exists to see if we need to reconnect the device or keep it as is
                            var localConUSB = connectedUSBs.Any(usb => usb.SID != null && usb.VID != null && usb.PID != null && usb.VID.Equals(device.VID, StringComparison.OrdinalIgnoreCase) && usb.PID.Equals(device.PID, StringComparison.OrdinalIgnoreCase) && usb.SID.Equals(device.SID, StringComparison.OrdinalIgnoreCase));
                            device.Connected = localConUSB;
                        }

                        //there might be an instance where the USB has been unplugged and plugged back in, need to perform final check
                        foreach (USBDevice device in connectedUSBs)
                        {
                            if (device != null) // Ensure the device is not null
                            {
                                // Devices already in finalList are skipped. As a result, firmware
                                // is read once per VID, PID and SID combination for the life of
                                // the list.
                                var isKnown = finalList.Any(usb => usb.SID != null && usb.VID != null && usb.PID != null && usb.VID.Equals(device.VID, StringComparison.OrdinalIgnoreCase) && usb.PID.Equals(device.PID, StringComparison.OrdinalIgnoreCase) && usb.SID.Equals(device.SID, StringComparison.OrdinalIgnoreCase));
                                if (!isKnown)
                                {

                                    //go through the connectedUSBs and see if that device was not given the INIT treatment during the reconnect pass.
                                    //Fetch the matching device from the Crestron MSFT listings
                                    var crestronUSBDevice = CrestronUSBs.FirstOrDefault(dev =>
                                        dev.VID != null && dev.PID != null &&
                                        dev.VID.Equals(device.VID, StringComparison.OrdinalIgnoreCase) &&
                                        dev.PID.Equals(device.PID, StringComparison.OrdinalIgnoreCase)
                                    );
                                    if (crestronUSBDevice != null)
                                    {
                                        // Built as a new object rather than reusing the WMI one.
                                        // VID and PID take the catalogue's spelling, SID comes
                                        // from the live device, and Status, Model and PNPDeviceID
                                        // are not carried over.
                                        var newdev = new USBDevice
                                        {
                                            Connected = true,
                                            VID = crestronUSBDevice.VID,
                                            PID = crestronUSBDevice.PID,
                                            SID = device.SID,
                                            DeviceName = crestronUSBDevice.DeviceName,
                                            DeviceType = crestronUSBDevice.DeviceType,
                                            DeviceApp = crestronUSBDevice.DeviceApp,
                                            Type = crestronUSBDevice.Type,
                                            VerChkCmd = crestronUSBDevice.VerChkCmd,
                                            VerChkCmdArg = crestronUSBDevice.VerChkCmdArg,
                                            VerChkDelay = crestronUSBDevice.VerChkDelay,
                                            VerChkPath = crestronUSBDevice.VerChkPath,
                                            DevicenameSerialJoin = crestronUSBDevice.DevicenameSerialJoin,
                                            DeviceVersionSerialJoin = crestronUSBDevice.DeviceVersionSerialJoin,
                                        };
                                        newdev.Firmware = getVersion(
                                            crestronUSBDevice.VerChkPath,
                                            crestronUSBDevice.VerChkCmd,
                                            crestronUSBDevice.VerChkCmdArg,
                                            crestronUSBDevice.VerChkDelay,
                                            crestronUSBDevice.DeviceName
                                        );
                                        startDeviceApp(newdev.DeviceName, newdev.DeviceApp);
                                        finalList.Add(newdev);
                                    }
                                    else
                                    {
                                        Log(Thread.CurrentThread.ManagedThreadId.ToString(), $"[USBDeviceWatcher][finalUSBConnectionList] Match not found {device.VID + " " + device.PID + " " + device.SID}");
                                    }
                                }
                            }
                        }
                    }
                }
                catch(Exception ex)
                {
                    Log(Thread.CurrentThread.ManagedThreadId.ToString(), $"[USBDeviceWatcher][finalUSBConnectionList] finalUSBConnectionList failed{ex.StackTrace.ToString()}");
                }
                Log(Thread.CurrentThread.ManagedThreadId.ToString(), $"[USBDeviceWatcher][finalUSBConnectionList] Done!");
            }
        }

        /// <summary>
        /// Obtains the indivitual device version when necessary
        /// </summary>
        /// <param name="VerChkPath"></param>
        /// <param name="VerChkCmd"></param>
        /// <param name="VerChkCmdArg"></param>
        /// <param name="VerChkDelay"></param>
        /// <param name="DeviceName"></param>
        /// <returns></returns>
        public string getVersion(string VerChkPath, string VerChkCmd, string VerChkCmdArg, string VerChkDelay, string DeviceName)
        {
            Log(Thread.CurrentThread.ManagedThreadId.ToString(), $"[USBDeviceWatcher][getVersion] Version Getter");

            // Only one version check runs at a time across all instances, including its delay.
            lock (GetVersionLock)
            {
                Log(Thread.CurrentThread.ManagedThreadId.ToString(), $"[USBDeviceWatcher][getVersion] Path: {VerChkPath}");
                // Both values must be present. The process itself runs VerChkCmd with
                // VerChkCmdArg; VerChkPath only appears in log text.
                if (string.IsNullOrEmpty(VerChkCmd) || string.IsNullOrEmpty(VerChkPath))
                {
                    Log(Thread.CurrentThread.ManagedThreadId.ToString(), $"[USBDeviceWatcher][getVersion] Skipped {DeviceName}: Missing VerChkCmd or VerChkPath");
                    return null;
                }

                try
                {
                    // The delay is in milliseconds. A non-numeric, zero or negative value skips
                    // the wait.
                    if (int.TryParse(VerChkDelay, out int delayMs) && delayMs > 0)
                    {
                        Log(Thread.CurrentThread.ManagedThreadId.ToString(), $"[USBDeviceWatcher][getVersion] Waiting {delayMs}ms for {DeviceName}...");
                        System.Threading.Thread.Sleep(delayMs);
                    }

                    string raw = VerChkCmd + "\"" + VerChkPath + "\"";
                    Log(Thread.CurrentThread.ManagedThreadId.ToString(), raw);

                    // RedirectStandardOutput requires UseShellExecute false. This means FileName
                    // must name an executable directly, not a document or a shell association.
                    var psi = new ProcessStartInfo
                    {
                        FileName = VerChkCmd,
                        Arguments = VerChkCmdArg ?? "",
                        RedirectStandardOutput = true,
                        UseShellExecute = false,
                        CreateNoWindow = true
                    };

                    using (var process = Process.Start(psi))
                    {
                        Log(Thread.CurrentThread.ManagedThreadId.ToString(), "[USBDeviceWatcher][getVersion] process started");
                        if (process == null)
                        {
                            Log(Thread.CurrentThread.ManagedThreadId.ToString(), $"[USBDeviceWatcher][getVersion] Failed to start process for {DeviceName}");
                        }


                        // Output is read to the end before waiting, so a tool that fills the pipe
                        // cannot stall on a full buffer. ReadToEnd returns only after the tool
                        // closes its output, and until then the version lock and the list lock
                        // stay held.
                        string rawOut = process.StandardOutput.ReadToEnd().Trim();
                        process.WaitForExit(1000); // Wait up to 1s for safety
                        Log(Thread.CurrentThread.ManagedThreadId.ToString(), $"[USBDeviceWatcher][getVersion] Raw output for {DeviceName}: {rawOut}");

                        // The exit code is only logged; output from a non-zero exit is still
                        // parsed. Reading ExitCode throws if the tool is still running after the
                        // one-second wait, and the outer catch then returns null.
                        int exitCode = process.ExitCode;
                        Log(Thread.CurrentThread.ManagedThreadId.ToString(), $"[USBDeviceWatcher][getVersion] Exit code: {exitCode}");

                        // Extract just the JSON line
                        int jsonStart = rawOut.IndexOf('{');
                        int jsonEnd = rawOut.LastIndexOf('}') + 1;
                        if (jsonStart >= 0 && jsonEnd > jsonStart)
                        {
                            string jsonStr = rawOut.Substring(jsonStart, jsonEnd - jsonStart).Trim();
                            Log(Thread.CurrentThread.ManagedThreadId.ToString(), $"[USBDeviceWatcher][getVersion] Extracted JSON: {jsonStr}");

                            try
                            {
                                // Values must be strings or scalars; a nested object makes the
                                // parse throw, and null is returned. The "Version" key is looked
                                // up case-sensitively.
                                var parsed = JsonConvert.DeserializeObject<Dictionary<string, string>>(jsonStr);
                                if (parsed.TryGetValue("Version", out string version))
                                {
                                    Log(Thread.CurrentThread.ManagedThreadId.ToString(), $"[USBDeviceWatcher][getVersion] Firmware set to {version} for {DeviceName}");
                                    return version;
                                }
                                else
                                {
                                    Log(Thread.CurrentThread.ManagedThreadId.ToString(), $"[USBDeviceWatcher][getVersion] 'Version' key not found in parsed JSON for {DeviceName}");
                                    return null;
                                }
                            }
                            catch (Exception ex)
                            {
                                Log(Thread.CurrentThread.ManagedThreadId.ToString(), $"[USBDeviceWatcher][getVersion] Failed to parse JSON for {DeviceName}: {ex.Message}");
                            }
                        }
                        else
                        {
                            Log(Thread.CurrentThread.ManagedThreadId.ToString(), $"[USBDeviceWatcher][getVersion] No JSON object found in output for {DeviceName}");
                        }

                        return null;
                    }

                }

                catch (Exception ex)
                {
                    Log(Thread.CurrentThread.ManagedThreadId.ToString(), $"[USBDeviceWatcher][getVersion] Exception for {DeviceName}: {ex.Message}");
                    return null;
                }
            }
        }
      
        /// <summary>
        /// Determines if a windows app should be launched, routes the recouce string to the MSFT module that the system understands
        /// </summary>
        /// <param name="deviceName"></param>
        /// <param name="deviceApp"></param>
        private void startDeviceApp(string deviceName, string deviceApp)
        {
            lock(StartDeviceAppLock)
            {
                if (!string.IsNullOrEmpty(deviceApp))
                {
                    try
                    {
                        Log(Thread.CurrentThread.ManagedThreadId.ToString(), $"[USBDeviceWatcher] [startDeviceApp] Launching {deviceApp} for {deviceName}");
                        // Shell execute lets deviceApp be anything the Windows shell can open, not
                        // only an executable.
                        var psi = new ProcessStartInfo
                        {
                            FileName = deviceApp,
                            UseShellExecute = true,
                            CreateNoWindow = true // Ensures no console window is created
                        };

                        var proc = Process.Start(psi);
                        // With shell execute, Process.Start can return null when no new process is
                        // created. Nothing is tracked in that case, so that app is never
                        // relaunched.
                        if (proc != null)
                        {
                            // Keyed by app path. Two devices that share an app keep one entry, and
                            // the later process replaces the earlier one, which is no longer
                            // watched.
                            launchedDeviceApps[deviceApp] = proc;
                            Log(Thread.CurrentThread.ManagedThreadId.ToString(), $"[USBDeviceWatcher] [startDeviceApp] Launched {deviceApp} Process ID : {proc.Id}");
                        }
                    }
                    catch (Exception ex)
                    {
                        Log(Thread.CurrentThread.ManagedThreadId.ToString(), $"[USBDeviceWatcher] [startDeviceApp] {deviceApp} ex: {ex.StackTrace.ToString()}");
                    }
                }
                else
                {
                    Log(Thread.CurrentThread.ManagedThreadId.ToString(), $"[USBDeviceWatcher] [startDeviceApp] {deviceName} has no device app");
                }
            }
        }

        /// <summary>
        /// Checks if any device has its app running, if an app has exited from a device launch, that app is relaunched
        /// </summary>
        private void CheckLaunchedAppStatus()
        {
            // Runs only after a debounced refresh, so an app that exits is relaunched at the next
            // USB hub change, not on a schedule. Every tracked app is relaunched, whether or not
            // its device is still connected.
            lock (CheckLaunchedAppStatusLock)
            {
                Log(Thread.CurrentThread.ManagedThreadId.ToString(), "[USBDeviceWatcher][CheckLaunchedAppStatus] Checking Status of launched Device Apps...");
                // Exited apps are collected first and relaunched after the loop, because assigning
                // to launchedDeviceApps during the foreach would invalidate its enumerator.
                List<string> exitedApps = new List<string>();

                foreach (var kvp in launchedDeviceApps)
                {
                    string app = kvp.Key;
                    Process proc = kvp.Value;

                    if (proc.HasExited)
                    {
                        Log(Thread.CurrentThread.ManagedThreadId.ToString(), $"[USBDevier] [CheckLaunchedAppStatus] WARNING: {app} for ({proc.Id}) has exited: {proc.ExitCode}. Restarting process");
                        exitedApps.Add(app);
                    }
                    else
                    {
                        Log(Thread.CurrentThread.ManagedThreadId.ToString(), $"[USBDevier] [CheckLaunchedAppStatus] {app} for ({proc.Id}) is still running...");
                    }
                }

                // Relaunch exited apps
                foreach (string app in exitedApps)
                {
                    try
                    {
                        var psi = new ProcessStartInfo
                        {
                            FileName = app,
                            UseShellExecute = true,
                            CreateNoWindow = true // Ensures no console window is created
                        };

                        var proc = Process.Start(psi);
                        if (proc != null)
                        {
                            launchedDeviceApps[app] = proc;
                            Log(Thread.CurrentThread.ManagedThreadId.ToString(), $"[USBDeviceWatcher] [CheckLaunchedAppStatus] Launched {app} Process ID : {proc.Id}");
                        }
                    }
                    catch (Exception ex)
                    {
                        Log(Thread.CurrentThread.ManagedThreadId.ToString(), $"[USBDeviceWatcher] [CheckLaunchedAppStatus] {app} ex: {ex.StackTrace.ToString()}");
                    }
                }
            }
        }

        /// <summary>
        /// Returns the final matched crestron device list for consumption
        /// </summary>
        /// <returns></returns>
        public List<USBDeviceWatcher.USBDevice> getFinalList()
        {
            // Returns the live finalList, not a copy, so callers see later refreshes and appends.
            lock (GetFinalListLock)
            {
                try
                {
                    Log(Thread.CurrentThread.ManagedThreadId.ToString(), $"[USBDeviceWatcher][getFinalList] Started");
                    Log(Thread.CurrentThread.ManagedThreadId.ToString(), "[USBDeviceWatcher][getFinalList] Detecting Local USBs which match Crestron device's credentials");

                    this.finalUSBConnectionList();// Get the final filtered connected USBs

                    foreach (USBDevice usb in finalList)
                    {
                        Log(Thread.CurrentThread.ManagedThreadId.ToString(), $"[USBDeviceWatcher][getFinalList] Final USB List: {usb.DeviceName} | VID:PID:SID = {usb.VID}:{usb.PID}:{usb.SID} | Firmware: {usb.Firmware} | Connect: {usb.Connected}");
                    }
                    Log(Thread.CurrentThread.ManagedThreadId.ToString(), $"[USBDeviceWatcher][getFinalList] FinalList Count: {finalList.Count}");
                    Log(Thread.CurrentThread.ManagedThreadId.ToString(), $"[USBDeviceWatcher][getFinalList] Finished");
                    return finalList;
                }

                catch (Exception ex)
                {
                    Log(Thread.CurrentThread.ManagedThreadId.ToString(), $"[USBDeviceWatcher][getFinalList] Exception ex:{ex.StackTrace.ToString()}");
                    return null;
                }
            }
        }

        /// <summary>
        /// Get the Locally connected crestron devices
        /// </summary>
        /// <returns></returns>
        public List<USBDevice> getLocalCrestronUSBs()
        {
            lock(GetLocalCrestronUSBsLock)
            {
                try
                {
                    Log(Thread.CurrentThread.ManagedThreadId.ToString(), "[USBDeviceWatcher][getLocalCrestronUSBs] Started");
                    Log(Thread.CurrentThread.ManagedThreadId.ToString(), "[USBDeviceWatcher][getLocalCrestronUSBs] Parses known Crestron USBs from Devices.json");
                    Log(Thread.CurrentThread.ManagedThreadId.ToString(), "[USBDeviceWatcher][getLocalCrestronUSBs] Compares that to the local USBs from parseJSONDevices()");
                    Log(Thread.CurrentThread.ManagedThreadId.ToString(), "[USBDeviceWatcher][getLocalCrestronUSBs] In any device where the VID & PID are the same the device it gets added to MatchedCrestronUSBs ");
                    List<USBDevice> localUSBs = new List<USBDevice>();

                    // A null result from parseJSONDevices throws on Count, and this method then
                    // returns null.
                    localUSBs = this.parseJSONDevices();
                    Log(Thread.CurrentThread.ManagedThreadId.ToString(), $"[USBDeviceWatcher][getLocalCrestronUSBs] Local USBs read {localUSBs.Count}...");
                    foreach (USBDevice local in localUSBs)
                    {
                        Log(Thread.CurrentThread.ManagedThreadId.ToString(), $"[USBDeviceWatcher][getLocalCrestronUSBs] {local.DeviceName} {local.VID} {local.PID} {local.SID}");
                    }
                    //MatchedCrestronUSBs contains local usb disconnections
                    var MatchedCrestronUSBs = localUSBs.Where(local => CrestronUSBs.Any(cres => String.Equals(local.VID, cres.VID, StringComparison.OrdinalIgnoreCase) && String.Equals(local.PID, cres.PID, StringComparison.OrdinalIgnoreCase))).ToList();
                    
                    //disconnection handling
                    var unmatched = localUSBs
                        .Where(dev => !MatchedCrestronUSBs.Any(matched =>
                            String.Equals(dev.VID, matched.VID, StringComparison.OrdinalIgnoreCase) &&
                            String.Equals(dev.PID, matched.PID, StringComparison.OrdinalIgnoreCase)))
                        .ToList();

                    foreach (var dev in unmatched)
                    {
                        Log(Thread.CurrentThread.ManagedThreadId.ToString(), $"[USBDeviceWatcher] [getLocalCrestronUSBs] Unmatched devices: {dev.DeviceName} {dev.VID} {dev.PID} {dev.SID}");
                    }
                    Log(Thread.CurrentThread.ManagedThreadId.ToString(), $"[USBDeviceWatcher][getLocalCrestronUSBs] Finished");
                    return MatchedCrestronUSBs;

                }
                catch (Exception ex)
                {
                    Log(Thread.CurrentThread.ManagedThreadId.ToString(), $"[USBDeviceWatcher][getLocalCrestronUSBs]Error loading connected devices: ex: {ex.StackTrace.ToString()}");
                    return null;
                }
            }
        }

        /// <summary>
        /// Sends list of child devices. No usage, legacy code
        /// </summary>
        /// <param name="children"></param>
        /// <returns></returns>
        protected bool sendChildDevices(List<ChildDeviceList> children)
        {
            try
            {
                string strChildrenJson = JsonConvert.SerializeObject(children);
                MsgQueue _USBQueue = new MsgQueue("USBDeviceWatcher");
                _USBQueue.PushMsg(strChildrenJson);
                return true;
            }
            catch (Exception ex)
            {
                Log(Thread.CurrentThread.ManagedThreadId.ToString(), $"[USBDeviceWatcher][sendChildDevices]Error sending child devices: ex: {ex.StackTrace.ToString()}");
                return false;
            }
        }

        /// <summary>
        /// Builds a dictionary keyed by SID. A duplicate or null SID makes Add throw; the catch
        /// ends the loop and returns only the entries added before it. ConnectionStatus is the bool
        /// text "True" or "False".
        /// </summary>
        protected Dictionary<string, ChildDeviceList> TransportDeviceList(List<USBDevice> changeDeviceList)
        {
            lock (TransportDeviceListLock)
            {
                Log(Thread.CurrentThread.ManagedThreadId.ToString(), $"[USBDeviceWatcher][TransportDeviceList] changeDeviceList count=" + changeDeviceList.Count);

                Dictionary<string, ChildDeviceList> changeDeviceDict = new Dictionary<string, ChildDeviceList>();
                try
                {
                    foreach (var change in changeDeviceList)
                    {
                        Crestron.Utilities.Models.ObjectComponents.ChildDevices.ChildDeviceList devInfo = new Crestron.Utilities.Models.ObjectComponents.ChildDevices.ChildDeviceList();
                        devInfo.ConnectionStatus = change.Connected.ToString();
                        devInfo.Model = change.Model;
                        devInfo.IpAddress = change.IpAddress;
                        devInfo.MacAddress = "";
                        devInfo.Type = change.Type;
                        devInfo.Status = change.Status;
                        devInfo.FirmwareVersion = change.Firmware;

                        changeDeviceDict.Add(change.SID, devInfo);
                    }
                }
                catch (Exception ex)
                {
                    Log(Thread.CurrentThread.ManagedThreadId.ToString(), $"[USBDeviceWatcher][TransportDeviceList] Exception on call TransportDeviceList ex=" + ex.Message);
                }

                Log(Thread.CurrentThread.ManagedThreadId.ToString(), $"[USBDeviceWatcher][TransportDeviceList] Done list count=" + changeDeviceDict.Count);
                return changeDeviceDict;
            }
        }

        /// <summary>
        /// Device Change from usb. Used to ping UCPastor and transport messages to it.
        /// </summary>
        /// <param name="changeDeviceList"></param>
        /// <returns></returns>
        protected bool DeviceChange(List<USBDevice> changeDeviceList)
        {
            // True means only that the message was pushed onto the parent's request queue. The
            // outcome arrives later on that queue. The payload is the whole list, including
            // disconnected entries, with null fields left out.
            bool ret = true;

            lock (DeviceChangeLock)
            {
                try
                {
                    Log(Thread.CurrentThread.ManagedThreadId.ToString(), $"[USBDeviceWatcher][DeviceChange] Receive DeviceChange changes request.");

                    RRMsg requestMessage = new RRMsg();
                    requestMessage.requestAction = RRAction.Set;
                    requestMessage.requestResponseType = RRObjectType.USBManagerChildDevicesObject; // DeviceChange
                    requestMessage.requestResponseActionLevel = RRActionLevel.UPDATE;
                    requestMessage.requestTarget = "";
                    requestMessage.requestSubType = "";
                    // A new GUID for each message, so a response can be tied to its request.
                    requestMessage.transactionID = GetTransactionID();
                    requestMessage.requestPayLoad = JsonConvert.SerializeObject(changeDeviceList, new JsonSerializerSettings()
                    {
                        NullValueHandling = NullValueHandling.Ignore,
                        MissingMemberHandling = MissingMemberHandling.Ignore
                    }); //This is limited to 61k per message
                    requestMessage.secureMode = RRSecureMode.None;
                    requestMessage.MsgVersion = "1.0.0.0";
                    Log(Thread.CurrentThread.ManagedThreadId.ToString(), $"[USBDeviceWatcher][DeviceChange] Added request to the out going Request Queue. requestPayLoad= " + requestMessage.requestPayLoad);
                    Log(Thread.CurrentThread.ManagedThreadId.ToString(), $"[USBDeviceWatcher][DeviceChange] Added request to the out going Request Queue. Queue size = " + this._parent.RequestResponseQueue.Count());
                    Log(Thread.CurrentThread.ManagedThreadId.ToString(), $"[USBDeviceWatcher][DeviceChange] Added request to the out going Request Queue. [before] Queue size = " + this._parent.RequestResponseQueue.Count());
                    this._parent.RequestResponseQueue.PushMsg(requestMessage); // push the request onto the servers queue, server will send transaction information back on the queue with the outcome.
                    Log(Thread.CurrentThread.ManagedThreadId.ToString(), $"[USBDeviceWatcher][DeviceChange] Added request to the out going Request Queue. [after] Queue size = " + this._parent.RequestResponseQueue.Count());
                }
                catch (Exception ex)
                {
                    Log(Thread.CurrentThread.ManagedThreadId.ToString(), $"[USBDeviceWatcher][DeviceChange] Exception on call DeviceChange ex=" + ex.Message);
                    ret = false;
                }

                Log(Thread.CurrentThread.ManagedThreadId.ToString(), $"[USBDeviceWatcher][DeviceChange] Finish processing DeviceChange changes.");
            }
            return ret;
        }

        /// <summary>
        /// [RRMsg] This method gets the unique transaction id.
        /// </summary>
        private string GetTransactionID()
        {
            // An empty string is returned if GUID creation throws.
            string transactionID = string.Empty;

            try
            {
                transactionID = System.Guid.NewGuid().ToString();
                Log(Thread.CurrentThread.ManagedThreadId.ToString(), $"[USBDeviceWatcher][GetTransactionID]  Get Transaction ID = {transactionID}");

            }
            catch (Exception ex)
            {
                Log(Thread.CurrentThread.ManagedThreadId.ToString(), $"[USBDeviceWatcher][GetTransactionID] Exception , err={ex.Message}");
            }

            return transactionID;
        }

        /// <summary>
        /// Logs messages
        /// </summary>
        /// <param name="threadID"></param>
        /// <param name="msg"></param>
        private void Log(string threadID, string msg)
        {
            _parent.Log(Thread.CurrentThread.ManagedThreadId.ToString(), msg);
        }

        /*
         * Models
         */

        /// <summary>
        /// A Class that defines a USB device and any meta data associated with it.
        /// </summary>
        public class USBDevice : ChildDevice
        {
            public string PNPDeviceID { get; set; }
            public string VerChkCmd { get; set; }
            public string VerChkPath { get; set; }
            /// <summary>
            /// Milliseconds, stored as text and parsed in getVersion.
            /// </summary>
            public string VerChkDelay { get; set; }
            public string VerChkCmdArg { get; set; }
            public string DevicenameSerialJoin { get; set; }
            public string DeviceVersionSerialJoin { get; set; }
            public string Firmware { get; set; }
            public string Version {  get; set; }
        }


        /// <summary>
        ///  A subclass that defines a ChildDevice
        /// </summary>
        public class ChildDevice
        {
            /// <summary>
            /// Holds the devices name
            /// </summary>
            public string DeviceName { get; set; }

            /// <summary>
            /// Holds the devices VID
            /// </summary>
            public string VID { get; set; }
            /// <summary>
            /// Holds the devices PID
            /// </summary>
            public string PID { get; set; }
            /// <summary>
            /// Holds the devices type
            /// </summary>
            public string DeviceType { get; set; }
            /// <summary>
            /// Holds the devices' app to launch
            /// </summary>
            public string DeviceApp { get; set; }
            /// <summary>
            /// Holds the devices model
            /// </summary>
            public string Model { get; set; }
            /// <summary>
            /// Holds a bool value to indicate the connection state of the device.
            /// </summary>
            public bool Connected { get; set; }
            /// <summary>
            /// Holds the devices IP
            /// </summary>
            public string IpAddress { get; set; }
            /// <summary>
            /// Holds the device type
            /// </summary>
            public string Type { get; set; }
            /// <summary>
            /// Holds the devices status data
            /// </summary>
            public string Status { get; set; }
            /// <summary>
            /// Holds the SID of the device
            /// </summary>
            public string SID { get; set; }

            public override string ToString()
            {
                return $"{DeviceName} ({VID : PID}) Connected: ({Connected})";
            }
        }

        /// <summary>
        /// Root class that defines the root array from Devices.json
        /// </summary>
        public class USBDeviceWatcheroot
        {
            /// <summary>
            ///        Holds the array that houses all known Crestron devices
            /// </summary>
            public List<USBDevice> USBDevices { get; set; }
        }

        /// <summary>
        /// Fimware version information protocol
        /// </summary>
        public class FirmwareVersionInfo
        {
            public string PkgName { get; set; }
            public string Version { get; set; }
            public string IPAddress { get; set; }

        }
    }
}
