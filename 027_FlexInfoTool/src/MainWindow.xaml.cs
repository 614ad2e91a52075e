/*
 * Main WPF window that checks the engine model, gathers engine information and replaces a firewall
 * rule in the background, then finds UI panels and runs log gathering on them. Shared state lives
 * in the GlobalVars singleton GV. Discovery events pass through AutoDiscovery_OnDeviceDiscovered
 * into GV.DiscoveredDevices, and Devices_CollectionChanged wraps each new device in an InfoTask.
 * Each task goes either into GV.PanelTaskList for running or into DiscoveryList for the user to
 * pick from. A one-second timer falls back to broadcast discovery after five ticks and gives up
 * after eight. The start button checks credentials and starts the engine task and the panel tasks
 * on the thread pool; the completion handlers call AllTasksCompleted once every task is done,
 * which totals errors, builds the final zip and opens the uploader.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NordaVex;
using MiveLor.Helpers.AutoDiscover;
using Microsoft.Win32;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using System.Windows.Threading;
using Viewbox = System.Windows.Controls.Viewbox;
using System.ComponentModel;

namespace FlexInfoTool
{
    /// <summary>
    ///     Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        #region Public Properties

        /// <summary>
        /// Raised by the property setters below so that WPF bindings on this window pick up the new
        /// values.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the caller's name when no argument is given; the setters here
        /// pass nameof explicitly instead.
        /// </summary>
        protected virtual void RaisePropertyChanged([CallerMemberName] string PropertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(PropertyName));
        }

        /// <summary>
        /// Setting the count also derives TasksRunning, so 2 gives true and 0 gives false. There is
        /// no equality check, so every set raises a notification even when the value is unchanged.
        /// </summary>
        public int TasksRunningCount
        {
            get => _TasksRunningCount;
            set
            {
                _TasksRunningCount = value;
                TasksRunning = value > 0;
                RaisePropertyChanged(nameof(TasksRunningCount));
            }
        }

        public bool TasksRunning
        {
            get => _TasksRunning;
            set
            {
                _TasksRunning = value;
                RaisePropertyChanged(nameof(TasksRunning));
            }
        }

        public bool SingleItemSelected
        {
            get => _SingleItemSelected;
            set
            {
                _SingleItemSelected = value;
                RaisePropertyChanged(nameof(SingleItemSelected));
            }
        }

        /// <summary>
        /// Holds a reference to an InfoTask copied by TaskGrid_Copy, not the system clipboard;
        /// inside this class the name refers to this property rather than the WPF Clipboard class.
        /// The setter keeps HaveClipboard in step, so null gives false.
        /// </summary>
        public InfoTask Clipboard
        {
            get => _Clipboard;
            set
            {
                _Clipboard = value;
                HaveClipboard = Clipboard != null;
                RaisePropertyChanged(nameof(Clipboard));
            }
        }

        public bool HaveClipboard
        {
            get => _HaveClipboard;
            set
            {
                _HaveClipboard = value;
                RaisePropertyChanged(nameof(HaveClipboard));
            }
        }

        public System.Timers.Timer TimerDiscoverIndicator;
        public System.Threading.Timer AutoUpdateTimer;

        #endregion

        #region Private Properties

        /// <summary>
        /// Base address for the automatic update check at startup and for the release-notes page
        /// path.
        /// </summary>
        private const string AuRootUrl = "https://files.example/tools";
        private string BuildVersion = string.Empty;

        /// <summary>
        /// Passed to both update checks; its Major, Minor and Build parts also form the
        /// release-notes file name.
        /// </summary>
        private Version AssemblyVersion = Assembly
            .GetExecutingAssembly().GetName().Version;

        /// <summary>
        /// Process friendly name with every ".exe" removed, so "Tool.exe" becomes "Tool"; used
        /// twice in the release-notes path.
        /// </summary>
        private string ApplicationName = AppDomain.CurrentDomain.FriendlyName.Replace(".exe", string.Empty);
        /// <summary>
        /// Candidate panels shown in TaskGrid_Zoom for the user to pick through
        /// SelectDevice_OnClick; GV.PanelTaskList holds the tasks that actually run.
        /// </summary>
        private ObservableCollection<InfoTask> DiscoveryList = new ObservableCollection<InfoTask>();

        /// <summary>
        /// Written by the three completion handlers and read by AllTasksCompleted when it sets
        /// GV.ErrorPresent.
        /// </summary>
        private bool AllTasksComplete;
        private System.Timers.Timer TimerDeviceDiscover;
        private AutoUpdateDialog AuDialog;
        private ObservableCollection<DiscoveredDevice> Devices;
        private UceTask UceDevices;
        private UC2DeviceInfo Uc2Devices;
        private int TotalErrorCount;
        private int _TasksRunningCount;
        private bool _TasksRunning;
        private bool _SingleItemSelected;
        private InfoTask _Clipboard;
        private bool _HaveClipboard;
        /// <summary>
        /// Set when the remote client list contains an entry named "UC-2"; it makes
        /// Devices_CollectionChanged start the hostname lookup thread.
        /// </summary>
        private bool Uc2DevicePresent;
        /// <summary>
        /// True once the timer's fifth tick found no panels and switched to broadcast discovery. In
        /// Teams mode it makes Devices_CollectionChanged send new devices to DiscoveryList instead
        /// of GV.PanelTaskList.
        /// </summary>
        private bool TimerDeviceDiscoverAuto;

        private GlobalVars GV = GlobalVars.Instance;
        private FirewallHelper FW = FirewallHelper.Instance;
        /// <summary>
        /// PasswordBox.Password is not a dependency property and cannot be bound, so each task's
        /// box is kept here so that pasted credentials can be pushed into the visible box.
        /// </summary>
        private Dictionary<InfoTask, PasswordBox> PasswordBoxes = new Dictionary<InfoTask, PasswordBox>();
        /// <summary>
        /// Captured again in the constructor and in GetRemoteDisplayList; used with Send to run
        /// collection changes raised by background events on the UI thread.
        /// </summary>
        private SynchronizationContext uiContext = SynchronizationContext.Current;
        private UceDeviceInfo UceDeviceInformation = new UceDeviceInfo();
        private RemoteDisplayInfo RemoteDisplays = new RemoteDisplayInfo();

        /// <summary>
        /// Routed commands whose key gestures and handlers are attached in the constructor.
        /// </summary>
        private RoutedCommand AutoDiscoverShortcut = new RoutedCommand();
        private RoutedCommand VersionInfoShortcut = new RoutedCommand();
        private RoutedCommand HelpTopicsShortcut = new RoutedCommand();
        private RoutedCommand UceErrorBoxViewer = new RoutedCommand();

        /// <summary>
        ///     Initialize various components and start the task list collection event.
        /// </summary>
        public MainWindow()
        {
            // Must run first, because the lines that follow use the named controls it creates.
            InitializeComponent();

            // Subscribed before any list is filled, so the credentials button state and
            // GV.RemoteClientList follow every change.
            GV.PanelTaskList.CollectionChanged += TaskList_CollectionChanged;

            var version = Assembly
                .GetExecutingAssembly()
                .GetName()
                .Version;

            // Four-part version text, for example 1.2.3.4, shown in the About box and written to VersionInfo.json.
            BuildVersion = $"{version.Major}.{version.Minor}.{version.Build}.{version.Revision}";
            GV.InfoToolVersion = BuildVersion;
            Devices = GV.DiscoveredDevices;
            // Devices is the same collection as GV.DiscoveredDevices; this handler is the only
            // path by which discovered devices become InfoTasks in this window.
            Devices.CollectionChanged += Devices_CollectionChanged;
            GV.UploaderWindow = new UploaderSettings();
            GV.ProcessDeviceDiscovery = true;

            MenuUploader.DataContext = GV;

            uiContext = SynchronizationContext.Current;

            // Every discovery event goes through a model filter before it reaches GV.
            AutoDiscovery.OnDeviceDiscovered += AutoDiscovery_OnDeviceDiscovered;

            // The results location is resolved first, then bound two-way so that edits in the
            // textbox flow back to GV.FinalResultLocation.
            GV.FinalResultLocation = GV.SetFinalResultLocation();
            ResultsLocationTextbox.SetBinding(TextBox.TextProperty, BindingHelper.CreateTwoWayBinding(GV, "FinalResultLocation"));


            // All of these follow GV.ControlsEnabled one-way. StartSelected_OnClick sets it false
            // to lock the UI during gathering, and the startup continuation and AllTasksCompleted
            // set it back to true.
            TaskGrid.SetBinding(IsHitTestVisibleProperty, BindingHelper.CreateOneWayBinding(GV, "ControlsEnabled"));
            UCEGrid.SetBinding(IsHitTestVisibleProperty, BindingHelper.CreateOneWayBinding(GV, "ControlsEnabled"));
            ResultsLocationChangeButton.SetBinding(IsEnabledProperty, BindingHelper.CreateOneWayBinding(GV, "ControlsEnabled"));
            GatherAllLogsButton.SetBinding(IsEnabledProperty, BindingHelper.CreateOneWayBinding(GV, "ControlsEnabled"));
            gridDeviceControls.SetBinding(IsEnabledProperty, BindingHelper.CreateOneWayBinding(GV, "ControlsEnabled"));
            CheckForUpdate.SetBinding(IsEnabledProperty, BindingHelper.CreateOneWayBinding(GV, "ControlsEnabled"));
            TaskGrid_Zoom.SetBinding(IsEnabledProperty, BindingHelper.CreateOneWayBinding(GV, "ControlsEnabled"));
            // The progress bar follows GV.Progress, which GV.GetUceDeviceInfo is given while the
            // engine information loads.
            UceLoadingProgress.SetBinding(ProgressBar.ValueProperty, BindingHelper.CreateOneWayBinding(GV, "Progress.Value"));
            UceLoadingProgress.SetBinding(ProgressBar.MaximumProperty, BindingHelper.CreateOneWayBinding(GV, "Progress.Max"));

            // Ctrl+Alt+D opens the engine auto-discover dialog, Ctrl+Alt+U the version popup, F1
            // the help file and Ctrl+Alt+E the general logger.
            AutoDiscoverShortcut.InputGestures.Add(new KeyGesture(Key.D,
                ModifierKeys.Control | ModifierKeys.Alt));

            CommandBindings.Add(new CommandBinding(AutoDiscoverShortcut, CommandAutoDiscover_OnClick));

            VersionInfoShortcut.InputGestures.Add(new KeyGesture(Key.U,
                ModifierKeys.Control | ModifierKeys.Alt));

            CommandBindings.Add(new CommandBinding(VersionInfoShortcut, CommandVersionInfo_OnClick));

            HelpTopicsShortcut.InputGestures.Add(new KeyGesture(Key.F1));

            CommandBindings.Add(new CommandBinding(HelpTopicsShortcut, HelpTopics_OnClick));

            UceErrorBoxViewer.InputGestures.Add(new KeyGesture(Key.E,
                ModifierKeys.Control | ModifierKeys.Alt));

            CommandBindings.Add(new CommandBinding(UceErrorBoxViewer, UceErrorViewbox_OnClick));

            // Called last, because its continuation relies on the bindings and event handlers set
            // up above.
            InitializeWorkingData();
        }

        private void MainWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            AuDialog = new AutoUpdateDialog();
            // Waits seven seconds after the window loads and then runs the automatic update check
            // on a separate thread, leaving the UI thread free.
            var StartupCheck = new Thread(() =>
            {
                Thread.Sleep(7000);
                AuDialog.CheckForUpdateAuto(AssemblyVersion, AppDomain.CurrentDomain, AuRootUrl);
            });
            StartupCheck.Start();
        }

        private void MainWindow_OnClosed(object sender, EventArgs e)
        {
            // On close, the temp working folder is deleted recursively, the firewall rule is
            // removed if one with the exact name exists, and the application is shut down.
            var tempdir = Path.Combine(Path.GetTempPath(), "FlexInfoTool-Temp");
            if (Directory.Exists(tempdir))
            {
                Directory.Delete(tempdir, true);
            }

            // Removal happens only when a returned rule's Name matches the string exactly.
            var rules = FW.GetFirewallRules("Flex-InfoGatherTool");

            if (rules.Any(a => a.Name == "Flex-InfoGatherTool"))
            {
                //remove firewall rule
                FW.DelFirewallRule();
            }

            App.Current.Shutdown();
        }

        private void InitializeWorkingData()
        {
            GV.UploaderPassword = "UPLOADER_PASSWORD_PLACEHOLDER";
            // The warning box offers only OK, so closing it returns OK and shutdown is requested
            // whenever the model is NotDetected.
            GV.UceModelInfo = UceDeviceInformation.UcModel();

            if (GV.UceModelInfo.ModelType == GlobalVars.UcModel.NotDetected &&
                MessageBox.Show(this,
                    "Flex UC-Engine not detected.\r\nThe Flex Information Gathering Tool is designed to only run on a Flex UC-ENGINE\r\n\r\nPlease contact Crestron Support for further information.",
                    @"UC-Engine Not Detected",
                    MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.No) == MessageBoxResult.OK)
            {
                App.Current.Shutdown();
            }

            // The background work fills GV with engine information, reporting through GV.Progress,
            // and gets the engine task object. It then deletes any existing rule with this name
            // and adds a rule for this executable's path. The continuation runs only on
            // RanToCompletion; otherwise the loading grid stays visible and the controls stay
            // disabled.
            var task = Task.Run(() =>
            {
                
                GV.GetUceDeviceInfo(GV.Progress);
                UceDevices = UceDeviceInformation.GetDeviceInfo();

                var rules = FW.GetFirewallRules("Flex-InfoGatherTool");

                if (rules.Any(a => a.Name == "Flex-InfoGatherTool"))
                {
                    //remove firewall rule
                    FW.DelFirewallRule();
                }

                // Half-second pause between removing the old rule and adding the new one.
                Thread.Sleep(500);

                FW.AddFirewallRule(Assembly.GetExecutingAssembly().Location);

            }).ContinueWith(t =>
            {
                if (t.Status == TaskStatus.RanToCompletion)
                {
                    // The error log is cleared before the handlers are attached, and DataContext
                    // becomes a one-element array that holds the engine task.
                    UceDevices.ErrorLog.Clear();
                    UceDevices.OnTaskComplete += UceDevices_OnTaskComplete;
                    UceDevices.OnFileCreated += UceDevices_OnFileCreated;
                    DataContext = new[] { UceDevices };
                    gridUceLoading.Visibility = Visibility.Hidden;

                    if (GV.UceFirmwareVerion >= new Version("1.00.19.000"))
                    {
                        GV.UceCrestronAppV19 = true;
                    }

                    // Panel discovery starts only after the engine information has loaded.
                    GetRemoteDisplayList();

                    GV.ControlsEnabled = true;
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        private void ResultsLocationChangeButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The folder dialog opens at the current location when it exists, otherwise at the
            // default from SetFinalResultLocation. Only OK stores the new path and writes it to
            // the registry.
            var FB = new System.Windows.Forms.FolderBrowserDialog();

            if (GV.FinalResultLocationExists())
            {
                FB.SelectedPath = GV.FinalResultLocation;
            }
            else
            {
                FB.SelectedPath = GV.SetFinalResultLocation();
            }

            if (FB.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                GV.FinalResultLocation = FB.SelectedPath;
                GV.WriteRegistrySettings();
            }
        }

        private void CheckForUpdate_OnClick(object sender, RoutedEventArgs e)
        {
            // The manual check runs on its own thread, the same way as the startup check, but
            // passes its own address literal.
            AuDialog = new AutoUpdateDialog();
            var ManualCheck = new Thread(() =>
            {
                AuDialog.CheckForUpdateManual(
                    AssemblyVersion,
                    AppDomain.CurrentDomain,
                    "https://files.example/Tools");
            });
            ManualCheck.Start();
        }

        private void UceDevices_OnFileCreated(object sender, FileCreatedEventArgs e)
        {
            // Send blocks the raising thread until the add has run on the UI thread, where the
            // bound collection must be changed.
            uiContext.Send(x => GV.FlexLogFiles.Add(e.File), null);
        }

        private void UceErrorViewbox_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Expects to be attached only to a Viewbox whose DataContext is the engine task; it
            // opens that task's error log modally.
            Viewbox viewbox = sender as Viewbox;
            UceTask uceTask = viewbox.DataContext as UceTask;

            var W = new ErrorViewer(uceTask.ErrorLog);
            W.ShowDialog();
        }

        /// <summary>
        /// Handler for the Ctrl+Alt+E command; opens GeneralLogger without blocking, through Show.
        /// </summary>
        private void UceErrorViewbox_OnClick(object sender, RoutedEventArgs e)
        {
            var w = new GeneralLogger();
            w.Show();
        }

        /// <summary>
        /// Resets the discovery state (loading indicator on, timer restarted, the three lists
        /// cleared) and then branches on engine model and app mode. For RL2 and SR models both
        /// grids are hidden and nothing is discovered, but the timer started here keeps ticking.
        /// Teams mode reads the engine's remote client list. Zoom mode uses broadcast discovery and
        /// lets the user pick.
        /// </summary>
        private void GetRemoteDisplayList()
        {
            List<JsonClientData> RemoteDisplayList;

            DevicesLoadingIndicator(true);
            TimerDeviceDiscover_Start();
            GV.DiscoveredDevices.Clear();
            GV.PanelTaskList.Clear();
            DiscoveryList.Clear();

            if (GV.UceModelType == GlobalVars.UcModel.RL2 ||
                GV.UceModelType == GlobalVars.UcModel.SR)
            {
                SetDeviceTaskGrid(GlobalVars.TaskGridMode.Hidden);
                return;
            }

            GV.ProcessDeviceDiscovery = true;
            // Stored in GV so that code outside this window can use the same UI context.
            GV.uiContext = SynchronizationContext.Current;
            uiContext = GV.uiContext;

            if (GV.UceClientAppMode == GlobalVars.UcAppMode.Teams)
            {
                RemoteDisplayList = null;
                var Timerdiscover = Task.Run(() =>
                {
                    // Assigned inside the background lambda and read only in the continuation,
                    // after the fetch has finished.
                    RemoteDisplayList = new List<JsonClientData>(RemoteDisplays.GetClientList());
                }).ContinueWith(t =>
                {
                    if (t.Status == TaskStatus.RanToCompletion)
                    {
                        SetDeviceTaskGrid(GlobalVars.TaskGridMode.DeviceDiscovered);
                        foreach (var client in RemoteDisplayList)
                        {
                            // An entry named exactly "UC-2" is queried directly and marks
                            // Uc2DevicePresent. Other names found in the display filter only add
                            // their IP to GV.ManualDevices, which DiscoverManualDevices then
                            // probes.
                            if (client.Name == "UC-2")
                            {
                                Uc2DevicePresent = true;

                                Uc2Devices = new UC2DeviceInfo();
                                Uc2Devices.GetDeviceInfo(client);
                            }
                            else if (GV.RemDisplayFilter.Contains(client.Name))
                            {
                                GV.ManualDevices.Add(client.IP);
                            }
                        }

                        DiscoverManualDevices();

                        TaskGrid.DataContext = GV.PanelTaskList;
                        TaskGrid.ItemsSource = GV.PanelTaskList;
                    }
                }, TaskScheduler.FromCurrentSynchronizationContext());
            }
            else if (GV.UceClientAppMode == GlobalVars.UcAppMode.Zoom)
            {
                // These model names are added to the filter that AutoDiscovery_OnDeviceDiscovered
                // checks, so only these panels reach the Zoom selection list.
                GV.AddRemDisplayFilter("TSW-760", "TS-770", "TS-770-GV");

                SetDeviceTaskGrid(GlobalVars.TaskGridMode.DeviceSelect);
                AutoDiscovery.Discover();

                TaskGrid_Zoom.DataContext = DiscoveryList;
                TaskGrid_Zoom.ItemsSource = DiscoveryList;
            }
        }

        /// <summary>
        /// DeviceDiscovered shows only TaskGrid, DeviceSelect shows only TaskGrid_Zoom, and Hidden
        /// shows neither. Dispatcher.Invoke is needed because the timer thread also calls this, and
        /// it waits until the change is applied.
        /// </summary>
        private void SetDeviceTaskGrid(GlobalVars.TaskGridMode Mode)
        {
            switch (Mode)
            {
                case GlobalVars.TaskGridMode.DeviceDiscovered:

                    Dispatcher.Invoke(() =>
                    {
                        TaskGrid.Visibility = Visibility.Visible;
                        TaskGrid_Zoom.Visibility = Visibility.Hidden;
                    });
                    break;
                case GlobalVars.TaskGridMode.DeviceSelect:
                    Dispatcher.Invoke(() =>
                    {
                        TaskGrid.Visibility = Visibility.Hidden;
                        TaskGrid_Zoom.Visibility = Visibility.Visible;
                    });
                    break;
                case GlobalVars.TaskGridMode.Hidden:
                    Dispatcher.Invoke(() =>
                    {
                        TaskGrid.Visibility = Visibility.Hidden;
                        TaskGrid_Zoom.Visibility = Visibility.Hidden;
                    });
                    break;
            }
        }

        /// <summary>
        ///     Handle the events of the automatic discovery of devices.
        /// </summary>
        private void AutoDiscovery_OnDeviceDiscovered(object sender, DiscoveredDeviceEventArgs e)
        {
            // A device is kept only when its model name is not blank, discovery processing is on,
            // and the name is in GV.RemDisplayFilter; a model "TS-770" passes in Zoom mode once
            // its filter entry has been added.
            if (!string.IsNullOrWhiteSpace(e.Device.ModelName) && GV.ProcessDeviceDiscovery && GV.RemDisplayFilter.Contains(e.Device.ModelName))
            {
                GV.AddDiscoveredDevice(e.Device);
            }
        }

        /// <summary>
        ///     Event to enable/disable the "Check Credentials" button depending on list state
        /// </summary>
        private void TaskList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Enabled only while at least one panel task exists. Any change that leaves tasks in
            // the list also rebuilds GV.RemoteClientList, which stops the discovery timer.
            btnCheckCredentials.IsEnabled = GV.PanelTaskList.Count > 0;

            if (GV.PanelTaskList.Count > 0)
            {
                SetRemoteClientList();
            }
        }

        /// <summary>
        ///     Handle/Add new devices into the task list to process.
        /// </summary>
        private void Devices_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // NewItems is set only for additions; after a Clear it is null, so the ?. comparison
            // is false and the handler does nothing.
            if (e.NewItems?.Count > 0 && GV.ProcessDeviceDiscovery)
            {
                foreach (var item in e.NewItems.Cast<DiscoveredDevice>().ToList())
                {
                    var T = new InfoTask(item);
                    // In Teams mode, before the timer fallback, each device becomes a runnable
                    // task with progress and completion handlers. A device is skipped if a task
                    // with an equal Device is already listed. After the fallback the timer is
                    // stopped and the task is offered in DiscoveryList instead.
                    if (GV.UceClientAppMode == GlobalVars.UcAppMode.Teams)
                    {
                        if (!TimerDeviceDiscoverAuto)
                        {
                            T.OnTaskProgress += InfoTask_OnTaskProgress;
                            T.OnTaskComplete += InfoTask_OnTaskComplete;

                            if (!GV.PanelTaskList.Any(d => d.Device == T.Device))
                            {
                                GV.PanelTaskList.Add(T);
                            }
                        }
                        else
                        {
                            TimerDeviceDiscover_Reset();
                            LabelConnectedPanels_SetContent("No connected panels found - select from auto discovered list below",
                                                    Colors.Black);

                            TaskGrid_Zoom.DataContext = DiscoveryList;
                            TaskGrid_Zoom.ItemsSource = DiscoveryList;

                            DiscoveryList.Add(T);
                        }
                    }
                    else if (GV.UceClientAppMode == GlobalVars.UcAppMode.Zoom)
                    {
                        // GV.PanelNotListed is set only by ManualDeviceDiscover and is cleared by
                        // the first device that arrives. That device goes straight to the task
                        // list, and devices arriving after it go to DiscoveryList for selection.
                        if (GV.PanelNotListed)
                        {
                            GV.PanelNotListed = false;
                            T.OnTaskProgress += InfoTask_OnTaskProgress;
                            T.OnTaskComplete += InfoTask_OnTaskComplete;

                            if (!GV.PanelTaskList.Any(d => d.Device == T.Device))
                            {
                                GV.PanelTaskList.Add(T);
                            }
                        }
                        else
                        {
                            TimerDeviceDiscover_Reset();
                            LabelConnectedPanels_SetContent("Discovered Panels Listed Below - Select panel used with Zoom UC-Engine",
                                                    Colors.Black);

                            DiscoveryList.Add(T);
                        }
                    }
                }

                DevicesLoadingIndicator(false);

                // On a separate thread, the first "UC-2" task's hostname is filled in from
                // Uc2Devices using its IP address text.
                var UpdateHostname = new Thread(() =>
                {
                    if (Uc2DevicePresent)
                    {
                        var UC2 = GV.PanelTaskList.Where(a => a.Device.ModelName == "UC-2").FirstOrDefault();
                        {
                            if (UC2 != null)
                            {
                                UC2.Device.Hostname = Uc2Devices.GetDeviceHost(UC2.Device.IpAddress.ToString());
                            }
                        }
                    }
                });
                UpdateHostname.Start();
            }
        }

        /// <summary>
        /// Runs in the background without being awaited: each manual IP gets a unicast discovery
        /// and a UC-2 information query, with 20 ms pauses. Uc2Devices is replaced on every pass,
        /// so afterwards it holds the instance for the last IP.
        /// </summary>
        private void DiscoverManualDevices()
        {
            var ADlist = Task.Run(async () =>
            {
                foreach (var Ip in await GV.GetManualIpList())
                {
                    AutoDiscovery.Discover(Ip);
                    Thread.Sleep(20);
                    Uc2Devices = new UC2DeviceInfo();
                    Uc2Devices.GetDeviceInfo(Ip);
                    Thread.Sleep(20);
                }
            });
        }

        /// <summary>
        /// Rebuilds GV.RemoteClientList from scratch from every task's device fields, stops the
        /// discovery timer and updates the label.
        /// </summary>
        private void SetRemoteClientList()
        {
            GV.RemoteClientList = new List<JsonClientData>();
            TimerDeviceDiscover_Reset();
            LabelConnectedPanels_SetContent("Connected Panels Listed Below",
                Colors.Black);

            foreach (var item in GV.PanelTaskList)
            {
                GV.RemoteClientList.Add
                (new JsonClientData
                {
                    IP = item.Device.IpAddress.ToString(),
                    MAC = item.Device.MacAddress.ToString(),
                    Fw = item.Device.Firmware.ToString(),
                    Name = item.Device.ModelName.ToString(),
                    SN = item.Device.SerialNumber.ToString()
                });
            }
        }

        /// <summary>
        /// The list is cleared before the modal dialog. ShowDialog blocks, so ManualDeviceDiscover
        /// sees whatever entries exist after the dialog closes.
        /// </summary>
        private void btnPanelNotListed_Click(object sender, RoutedEventArgs e)
        {
            GV.ManualDevices.Clear();
            var view = new ManualIpAddress();
            view.ShowDialog();
            ManualDeviceDiscover();
        }

        private void ManualDeviceDiscover()
        {
            // With no manual IPs nothing changes. Otherwise earlier discoveries are cleared, the
            // timer is restarted and PanelNotListed is set, so the first device found in Zoom mode
            // is taken directly as a task.
            if (GV.ManualDevices.Count > 0)
            {
                GV.DiscoveredDevices.Clear();
                GV.ProcessDeviceDiscovery = true;
                GV.uiContext = SynchronizationContext.Current;
                uiContext = GV.uiContext;

                SetDeviceTaskGrid(GlobalVars.TaskGridMode.DeviceDiscovered);
                DevicesLoadingIndicator(true);
                GV.PanelNotListed = true;
                TimerDeviceDiscover_Start();
                DiscoverManualDevices();
                TaskGrid.DataContext = GV.PanelTaskList;
                TaskGrid.ItemsSource = GV.PanelTaskList;
            }
        }

        /// <summary>
        /// The chosen candidate replaces the whole task list. Adding it fires
        /// TaskList_CollectionChanged, which rebuilds the remote client list.
        /// </summary>
        private void SelectDevice_OnClick(object sender, RoutedEventArgs e)
        {
            TotalErrorCount = 0;
            Button btn = sender as Button;
            InfoTask T = btn.DataContext as InfoTask;
            TimerDeviceDiscover_Reset();
            GV.PanelTaskList.Clear();
            LabelConnectedPanels_SetContent("Connected Panels Listed Below",
                                                Colors.Black);

            SetDeviceTaskGrid(GlobalVars.TaskGridMode.DeviceDiscovered);
            TaskGrid.DataContext = GV.PanelTaskList;
            TaskGrid.ItemsSource = GV.PanelTaskList;

            T.OnTaskProgress += InfoTask_OnTaskProgress;
            T.OnTaskComplete += InfoTask_OnTaskComplete;
            GV.PanelTaskList.Add(T);
        }

        #endregion

        #region Timers

        /// <summary>
        /// Counts one-second ticks since the last start or reset.
        /// </summary>
        private int _TimerDeviceDiscoverValue;

        private int timerDeviceDiscoverValue
        {
            set
            {
                _TimerDeviceDiscoverValue = value;
            }

            get => _TimerDeviceDiscoverValue;
        }

        /// <summary>
        /// The timer is created once and reused. Each start zeroes the tick count, clears the
        /// fallback flag and re-enables repeating ticks. Elapsed is raised on a thread-pool thread,
        /// which is why the tick handler changes the UI only through Dispatcher.
        /// </summary>
        private void TimerDeviceDiscover_Start()
        {
            if (TimerDeviceDiscover == null)
            {
                TimerDeviceDiscover = new System.Timers.Timer(1000);
                TimerDeviceDiscover.Elapsed += TimerDeviceDiscover_Elapsed;
            }

            TimerDeviceDiscoverAuto = false;
            TimerDeviceDiscover.AutoReset = true;
            TimerDeviceDiscover.Enabled = true;
            timerDeviceDiscoverValue = 0;
            LabelConnectedPanels_SetContent("Searching for UI Panels...",
                Colors.Black);
        }

        /// <summary>
        /// Leaves the timer alone if it was never created; otherwise it stops repeat ticks, zeroes
        /// the count and hides the loading indicator.
        /// </summary>
        private void TimerDeviceDiscover_Reset()
        {
            if (TimerDeviceDiscover != null)
            {
                TimerDeviceDiscover.AutoReset = false;
                TimerDeviceDiscover.Stop();
            }

            timerDeviceDiscoverValue = 0;
            DevicesLoadingIndicator(false);
        }

        /// <summary>
        /// At tick 5, about five seconds in, an empty task list switches to broadcast discovery in
        /// selection mode; otherwise the task grid is shown and the timer stops. Because a reset
        /// zeroes the count, the check for more than 8 after that stop sees 0. With no panels the
        /// ticks continue, and at tick 9 the timer stops and the red message is shown if the list
        /// is still empty.
        /// </summary>
        private void TimerDeviceDiscover_Elapsed(object sender, ElapsedEventArgs e)
        {
            timerDeviceDiscoverValue++;

            if (timerDeviceDiscoverValue == 5)
            {
                if (GV.PanelTaskList.Count == 0)
                {
                    TimerDeviceDiscoverAuto = true;
                    GV.PanelNotListed = false;
                    SetDeviceTaskGrid(GlobalVars.TaskGridMode.DeviceSelect);
                    Dispatcher.Invoke(() => DiscoveryList.Clear());
                    AutoDiscovery.Discover();
                }
                else
                {
                    SetDeviceTaskGrid(GlobalVars.TaskGridMode.DeviceDiscovered);

                    TimerDeviceDiscover_Reset();
                }

            }

            if (timerDeviceDiscoverValue > 8)
            {
                TimerDeviceDiscover_Reset();

                if (GV.PanelTaskList.Count == 0)
                {
                    LabelConnectedPanels_SetContent("No UI Panels Discovered - Hit 'Refresh UI Panels' to search again or verify panel settings.",
                                                    Colors.Red);
                    SetDeviceTaskGrid(GlobalVars.TaskGridMode.Hidden);
                    DevicesLoadingIndicator(false);
                }
            }

        }

        /// <summary>
        /// true shows the loading grid and hides the device controls and task grids, false does the
        /// reverse. In both cases GV.ControlsEnabled is set to true.
        /// </summary>
        private void DevicesLoadingIndicator(bool Show)
        {
            Dispatcher.Invoke(() =>
            {
                gridDevicesLoading.Visibility = Show ? Visibility.Visible : Visibility.Hidden;
                gridDeviceControls.Visibility = !Show ? Visibility.Visible : Visibility.Hidden;
                gridDeviceTasks.Visibility = !Show ? Visibility.Visible : Visibility.Hidden;
            });
            GV.ControlsEnabled = true;
        }

        #endregion

        #region InfoTask Events

        /// <summary>
        /// Clears all manual and automatic discovery state before running the full discovery again.
        /// </summary>
        private void RefreshPanels_OnClick(object sender, RoutedEventArgs e)
        {
            GV.PanelTaskList.Clear();
            GV.ManualDevices.Clear();
            GV.PanelNotListed = false;
            TimerDeviceDiscoverAuto = false;
            GetRemoteDisplayList();
        }

        /// <summary>
        /// Marshalled through Dispatcher.Invoke so that timer callbacks can call it; a new brush is
        /// made for each call.
        /// </summary>
        private void LabelConnectedPanels_SetContent(string Text, Color Color)
        {
            Dispatcher.Invoke(() =>
            {
                lblConnectedPanels.Content = Text;
                lblConnectedPanels.Foreground = new SolidColorBrush(Color);
            });
        }

        /// <summary>
        /// Recounts tasks that are in progress on every progress event; for example, 3 tasks with 2
        /// in progress gives 2 and TasksRunning true.
        /// </summary>
        private void InfoTask_OnTaskProgress(object sender, ProgressEventArgs e)
        {
            TasksRunningCount = GV.PanelTaskList.Where(a => a.InProgress).Count();
        }

        private void InfoTask_OnFileCreated(object sender, FileCreatedEventArgs e)
        {
            // Send adds the file to GV.SessionFiles on the UI thread and waits until it is done.
            uiContext.Send(x => GV.SessionFiles.Add(e.File), null);
        }

        /// <summary>
        /// Fills the box from the task's stored password and records the box for that task,
        /// replacing any box recorded earlier when the row's box loads again.
        /// </summary>
        private void PasswordBox_Loaded(object sender, RoutedEventArgs e)
        {
            var box = sender as PasswordBox;
            var task = box.DataContext as InfoTask;

            if (task != null)
            {
                box.Password = task.Password;

                if (PasswordBoxes.ContainsKey(task))
                {
                    PasswordBoxes[task] = box;
                }
                else
                {
                    PasswordBoxes.Add(task, box);
                }
            }
        }

        /// <summary>
        /// Writes each change back to the task; Clipboard pastes trigger this too, after they set
        /// the box's Password.
        /// </summary>
        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            var box = sender as PasswordBox;
            var task = box.DataContext as InfoTask;
            task.Password = box.Password;
        }

        /// <summary>
        /// Starts one row's task, using StartUc2 for "UC-2" devices and StartStop for all others,
        /// but only when the results location exists.
        /// </summary>
        private void Start_OnClick(object sender, RoutedEventArgs e)
        {
            if (GV.ResultsLocationExists())
            {
                Button btn = sender as Button;
                InfoTask task = btn.DataContext as InfoTask;

                if (task.Device.ModelName == "UC-2")
                {
                    task.StartUc2();
                }
                else
                {
                    task.StartStop();
                }

            }
            else
            {
                System.Windows.MessageBox.Show("The specified results directory does not exist.", "Invalid Results Directory");
            }
        }

        private void TaskGrid_EnableSelected(object sender, RoutedEventArgs e)
        {
            // ToList takes a copy of the selection before the flags are changed.
            var selected = TaskGrid.SelectedItems.OfType<InfoTask>().ToList();
            foreach (InfoTask task in selected)
            {
                task.EnableBatch = true;
            }
        }

        private void TaskGrid_DisableSelected(object sender, RoutedEventArgs e)
        {
            var selected = TaskGrid.SelectedItems.OfType<InfoTask>().ToList();
            foreach (InfoTask task in selected)
            {
                task.EnableBatch = false;
            }
        }

        private void TaskGrid_OnSelectionChange(object sender, SelectionChangedEventArgs e)
        {
            var SIC = TaskGrid.SelectedItems.Count;
            // True only when exactly one row is selected.
            SingleItemSelected = SIC == 1;
        }

        private void TaskGrid_OnMouseLeave(object sender, MouseEventArgs e)
        {
            // Forces a full garbage collection every time the mouse leaves the grid.
            GC.Collect();
        }

        /// <summary>
        /// All text is selected only when focus arrived while Tab was held, so focus by mouse click
        /// keeps the caret where it was clicked.
        /// </summary>
        private void UserPass_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (sender is System.Windows.Controls.TextBox)
            {
                System.Windows.Controls.TextBox Box = sender as System.Windows.Controls.TextBox;

                if (e.KeyboardDevice.IsKeyDown(Key.Tab))
                {
                    Box.SelectAll();
                }
            }
            else if (sender is PasswordBox)
            {
                var Box = sender as PasswordBox;

                if (e.KeyboardDevice.IsKeyDown(Key.Tab))
                {
                    Box.SelectAll();
                }
            }
        }

        private void ErrorViewbox_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Viewbox viewbox = sender as Viewbox;
            InfoTask infoTask = viewbox.DataContext as InfoTask;

            var W = new ErrorViewer(infoTask);

            W.ShowDialog();
        }

        private async void btnCheckCredentials_Click(object sender, RoutedEventArgs e)
        {
            // Only tasks flagged for the batch and not already running are checked; the combined
            // result is not used here.
            var BatchList = TaskGrid.Items.Cast<InfoTask>()
                .Where(a => a.EnableBatch && a.NotInProgress).ToList();

            await CheckCredentials(BatchList);
        }

        private void BatchEnable_OnClickEvent(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Task.Run given an async lambda returns a task that completes when the inner loop does,
        /// so the credentials are tested one after another. A blank username marks the task valid
        /// but bypassed, and StartSelected_OnClick then marks it complete without gathering. The
        /// continuation sets AllValid to true when no task has CredentialValid false. For example,
        /// three tasks with one invalid give false, and an empty list gives true.
        /// </summary>
        private async Task<bool> CheckCredentials(List<InfoTask> BatchList)
        {
            bool AllValid = false;

            await Task.Run(async () =>
                {
                    foreach (var task in BatchList)
                    {
                        task.ErrorLog.Clear();
                        task.Progress.Value = 0;
                        task.Progress.LabelText = "Checking Credentials...";

                        if (!string.IsNullOrEmpty(task.Username))
                        {
                            var CredCheck = new DeviceCredentialCheck(task);

                            task.CredentialValid = await CredCheck.TestCredentials();
                            task.IsBypassed = false;

                            task.Progress.LabelText = task.CredentialValid
                                ? "Credentials valid"
                                : "Credentials invalid - check username/password";
                        }
                        else
                        {
                            task.CredentialValid = true;
                            task.IsBypassed = true;
                            task.Progress.LabelText = "Log gather bypassed - Username field empty";
                        }
                    }
                })
                .ContinueWith(t =>
                {
                    if (t.IsCompleted)
                    {
                        AllValid = !BatchList.Any(a => !a.CredentialValid);
                    }
                });

            return AllValid;
        }

        /// <summary>
        /// Prepares a fresh run (temp results directory, cleared file lists, error total 0) and
        /// then goes through the prompts in order: blank template, UC-PR logs, empty usernames,
        /// credential check. After that it starts the engine task and the panel tasks on the thread
        /// pool.
        /// </summary>
        private async void StartSelected_OnClick(object sender, RoutedEventArgs e)
        {
            AllTasksComplete = false;
            GV.ResultsLocation = GV.GetTempDirectory();
            TotalErrorCount = 0;
            GV.SessionFiles.Clear();
            GV.FlexLogFiles.Clear();

            if (GV.FinalResultLocationExists())
            {
                if (GV.PanelTaskList.Count(a => a.EnableBatch && a.NotInProgress && (a.CommandLoader.CommandListPath == "Commands_!NewTemplate.txt")) >0)
                {
                    // YES clears EnableBatch on the matching tasks and continues, NO keeps them,
                    // and CANCEL returns before the controls are locked.
                    var res = MessageBox.Show(
                        "You have items with the blank NewTemplate selected. Would you like to unselect these items?\r\n\r\nYES will unselect the items and continue.\r\nNO will continue with the items selected.\r\nCANCEL will abort the operation.",
                        "Blank Template Selected", MessageBoxButton.YesNoCancel, MessageBoxImage.Warning, MessageBoxResult.Yes);

                    if (res == MessageBoxResult.Yes)
                    {
                        var BatchList = GV.PanelTaskList.Where(a => a.EnableBatch && a.NotInProgress && (a.CommandLoader.CommandListPath == "Commands_!NewTemplate.txt")).ToList();

                        foreach (var infoTask in BatchList)
                        {
                            infoTask.EnableBatch = false;
                        }
                    }
                    else if (res == MessageBoxResult.Cancel)
                    {
                        return;
                    }
                }

                GV.ControlsEnabled = false;

                Dispatcher.Invoke(() =>
                {
                    // The chained assignment returns the brush, so Dispatcher.Invoke uses its
                    // overload that takes a function.
                    var Descolor = btnDeviceDiscover.Foreground =
                        new SolidColorBrush(Colors.LightGray);
                    return Descolor;
                });

                // Asked only when GV.UcPrPresent is set and the firmware uses the newer path;
                // otherwise GV.UcPrEnable keeps its earlier value.
                if (GV.UcPrPresent && GV.UceCrestronAppV19)
                {
                    var UcPrResult = MessageBox.Show(
                        "UC-PR connected to UC-ENGINE.\r\n\r\nSelect YES to include UC-PR logs.\r\nSelect NO to not include UC-PR logs.\r\n\r\n!!!NOTE!!! UC-PR log collection will take 2-3 minutes.", "UC-PR Connected", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.Yes);

                    if (UcPrResult == MessageBoxResult.Yes)
                    {
                        GV.UcPrEnable = true;
                    }
                    if (UcPrResult == MessageBoxResult.No)
                    {
                        GV.UcPrEnable = false;
                    }
                }

                // The panel list is fixed here, so the credential check and the start loop both
                // work on the same tasks.
                List<InfoTask> PanelList = GV.PanelTaskList.Where(a => a.EnableBatch && a.NotInProgress).ToList();

                if (PanelList.Any(a => string.IsNullOrEmpty(a.Username)))
                {
                    if (MessageBox.Show(
                            "One or more panels listed contains empty Username field.\r\n\r\nPlease enter username to retrieve panel logs.\r\nIf left blank, panel logs will not be retrieved.\r\n\r\nSelect OK to continue without gathering panel logs or\r\nselect Cancel to enter username for panel log retrieval.",
                            "Username Blank", MessageBoxButton.OKCancel, MessageBoxImage.Warning,
                            MessageBoxResult.Cancel) == MessageBoxResult.Cancel)
                    {
                        GV.ControlsEnabled = true;
                        return;
                    }
                }

                if (!await CheckCredentials(PanelList))
                {
                    if (MessageBox.Show(
                            "Invalid Username/Password returned.\r\n\r\nSelect CANCEL to discontinue log gathering and\r\nverify username/password for UI panel(s).\r\n\r\nSelect OK to continue with UC-Engine log gathering.\r\nNOTE - UI panel(s) will not be included.",
                            "Username/Password Incorrect", MessageBoxButton.OKCancel, MessageBoxImage.Warning,
                            MessageBoxResult.Cancel) == MessageBoxResult.Cancel)
                    {
                        GV.ControlsEnabled = true;
                        return;
                    }
                }

                // The engine gathering method is chosen by the firmware flag set at startup.
                if (GV.UceCrestronAppV19)
                {
                    Task.Run(() =>
                    {
                        UceDevices.StartStop_v19();
                    });
                }
                else
                {
                    Task.Run(() =>
                    {
                        UceDevices.StartStop();
                    });
                }

                // Panel tasks are started one after another in list order on a single background
                // task; bypassed tasks are only marked complete.
                Task.Run(() =>
                    {
                        foreach (var infoTask in PanelList)
                        {
                            if (!infoTask.IsBypassed)
                            {
                                if (infoTask.Device.ModelName == "UC-2")
                                {
                                    infoTask.StartUc2();
                                }
                                else
                                {
                                    infoTask.StartStop();
                                }
                            }
                            else
                            {
                                infoTask.SetComplete(true);
                            }
                        }
                    });
            }
            else
            {
                MessageBox.Show("The specified results directory does not exist.", "Invalid Results Directory");
            }
        }

        /// <summary>
        /// When the engine finishes and panel tasks exist, all of them must be complete, otherwise
        /// it returns; with no panels the run counts as complete. If e.IsComplete is false,
        /// AllTasksComplete keeps its previous value.
        /// </summary>
        private void UceDevices_OnTaskComplete(object sender, CompleteEventArgs e)
        {
            if (e.IsComplete)
            {
                if (GV.PanelTaskList.Count > 0)
                {
                    AllTasksComplete = GV.PanelTaskList.All(c => c.IsComplete);
                    if (!AllTasksComplete) return;
                }
                else
                {
                    AllTasksComplete = true;
                }
            }
            
            if (AllTasksComplete)
            {
                AllTasksCompleted();
            }
        }

        /// <summary>
        /// The run counts as complete only when every panel task and the engine task report
        /// IsComplete; with no panels only the engine is checked.
        /// </summary>
        private void UcPrTasks_OnTaskComplete(object sender, CompleteEventArgs e)
        {
            if (e.IsComplete)
            {
                bool PanelsComplete = false;

                if (GV.PanelTaskList.Count > 0)
                {
                    PanelsComplete = GV.PanelTaskList.All(c => c.IsComplete);
                    if (!PanelsComplete) return;
                }
                else
                {
                    PanelsComplete = true;
                }

                if (PanelsComplete && UceDevices.IsComplete)
                {
                    AllTasksComplete = true;
                }
                else
                {
                    AllTasksComplete = false;
                }

            }

            if (AllTasksComplete)
            {
                AllTasksCompleted();
            }
        }

        /// <summary>
        /// A panel finishing triggers the final step only when every panel and the engine are
        /// complete. For example, with two panels and one still running, the flag is cleared and
        /// the handler returns.
        /// </summary>
        private void InfoTask_OnTaskComplete(object sender, CompleteEventArgs e)
        {
            if (e.IsComplete)
            {
                if (GV.PanelTaskList.All(c => c.IsComplete) && UceDevices.IsComplete)
                {
                    AllTasksComplete = true;
                }
                else
                {
                    AllTasksComplete = false;
                    return;
                }
            }


            if (AllTasksComplete)
            {
                AllTasksCompleted();
            }
        }

        /// <summary>
        /// Re-enables the controls, restores the discover button colour and adds the engine errors
        /// plus each panel's errors to TotalErrorCount, which the start handler reset to 0. For
        /// example, 2 engine errors and panels with 0 and 1 give 3, so GV.ErrorPresent becomes
        /// true. SetComplete(false) is called on every panel task.
        /// </summary>
        private void AllTasksCompleted()
        {
            GV.ControlsEnabled = true;
            Dispatcher.Invoke(() =>
            {
                var Descolor = btnDeviceDiscover.Foreground =
                    new SolidColorBrush(Colors.Black);
                return Descolor;
            });

            TotalErrorCount += UceDevices.ErrorLog.NumberOfErrors;
            GV.UceDevice = UceDevices;

            foreach (var item in GV.PanelTaskList)
            {
                item.SetComplete(false);
                TotalErrorCount += item.ErrorLog.NumberOfErrors;
            }

            if (TotalErrorCount > 0 && AllTasksComplete)
            {
                GV.ErrorPresent = true;
            }
            else if (TotalErrorCount == 0 && AllTasksComplete)
            {
                GV.ErrorPresent = false;
            }

            // The final zip is built on its own thread. File display proceeds without waiting for
            // it; the uploader is shown once the zip is built.
            var archtask = new Thread(() =>
            {
                // The uploader opens only after CreateFinalZip returns, and it is opened through
                // Dispatcher because this thread does not own the UI.
                UceDevices.CreateFinalZip();
                Dispatcher.Invoke(() => { LaunchUploader(); });
            });
            archtask.Start();

            // Runs on the calling thread right away, without waiting for the zip.
            UceDevices.DisplayFinalFiles();
        }

        private void LaunchUploader()
        {
            // Every listed temp directory that still exists is deleted recursively before the
            // uploader is shown.
            foreach (var Dir in GV.TempDirectory)
            {
                if (Directory.Exists(Dir))
                {
                    Directory.Delete(Dir, true);
                }
            }

            // A closed WPF window cannot be shown again, so a fresh one is made when the previous
            // one has closed.
            if (GV.UploaderWindow.IsClosed)
            {
                GV.UploaderWindow = new UploaderSettings();
            }
            GV.UploaderWindow.ShowDialog();
            GV.UploaderWindow.Topmost = true;
        }

        private void MenuUploader_OnClick(object sender, RoutedEventArgs e)
        {
            Dispatcher.Invoke(() => { LaunchUploader(); });
        }

        private void HelpAbout_OnClick(object sender, RoutedEventArgs e)
        {
            // Shows the four-part BuildVersion made in the constructor.
            System.Windows.MessageBox.Show(this,
                $"Crestron Flex Information Tool\r\nVersion: {BuildVersion}",
                "About Crestron Flex Information Tool",
                MessageBoxButton.OK,
                MessageBoxImage.Information);
        }

        private void HelpTopics_OnClick(object sender, RoutedEventArgs e)
        {
            // Both embedded help files are written to a temp folder, overwriting older copies on
            // every call, and the main file is opened with the Windows Forms help viewer.
            var HelpFilesDir = Path.GetTempPath() + "FlexInfoTool-Help\\";

            if (!Directory.Exists(HelpFilesDir))
            {
                Directory.CreateDirectory(HelpFilesDir);
            }

            var Flex_Info_Bytes = Properties.Resources.Flex_Info;
            var Flex_Info_Path = $"{HelpFilesDir}Help.chm";
            File.WriteAllBytes(Flex_Info_Path, Flex_Info_Bytes);

            var Legal_Bytes = Properties.Resources.Legal;
            File.WriteAllBytes($"{HelpFilesDir}Legal.chm", Legal_Bytes);

            System.Windows.Forms.Help.ShowHelp(null, Flex_Info_Path);
        }

        private void HelpReleaseNotes_OnClick(object sender, RoutedEventArgs e)
        {
            Process.Start($"{AuRootUrl}/{ApplicationName}/{ApplicationName}_{AssemblyVersion.Major}_{AssemblyVersion.Minor}_{AssemblyVersion.Build}.html");
        }

        private void LaunchVersionInfo()
        {
            // The version popup is shown modally.
            var InfoPop = new InfoPopUp();
            Dispatcher.Invoke(() => InfoPop.ShowDialog());
        }

        private void CommandVersionInfo_OnClick(object sender, RoutedEventArgs e)
        {
            Dispatcher.Invoke(() => { LaunchVersionInfo(); });
        }

        private void CommandAutoDiscover_OnClick(object sender, RoutedEventArgs e)
        {
            // The engine auto-discover dialog is shown modally.
            var view = new UceAutoDiscover();

            Dispatcher.Invoke(() => view.ShowDialog());
        }

        private void TaskGrid_Copy(object sender, RoutedEventArgs e)
        {
            // Copies only when exactly one row is selected, and stores a reference to that task
            // rather than a copy of its fields.
            var selected = TaskGrid.SelectedItems.OfType<InfoTask>().ToList();
            if (selected.Count == 1)
            {
                var task = selected.First();
                Clipboard = task;
            }
        }

        /// <summary>
        /// Relies on Clipboard having been set by TaskGrid_Copy. Only selected tasks that are not
        /// running get the copied username and password.
        /// </summary>
        private void TaskGrid_PasteUserPass(object sender, RoutedEventArgs e)
        {
            var selected = TaskGrid.SelectedItems.OfType<InfoTask>().ToList()
                .Where(a => a.InProgress == false).ToList();

            foreach (var infoTask in selected)
            {
                infoTask.Username = Clipboard.Username;
                infoTask.Password = Clipboard.Password;
                // The visible PasswordBox is not bound, so its Password is set here; that raises
                // PasswordChanged, which writes the same value back to the task.
                if (PasswordBoxes.ContainsKey(infoTask))
                {
                    PasswordBoxes[infoTask].Password = Clipboard.Password;
                }
            }
        }
        #endregion
    }
}
