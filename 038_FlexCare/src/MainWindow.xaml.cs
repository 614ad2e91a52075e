/*
 * Runs the window that inventories the local engine, its attached devices and nearby displays, and
 * lets the user activate, replace or remove their subscriptions through a REST service. The
 * constructor checks network reach, then either gathers data at once when running silently, or
 * shows the license page, whose acceptance registers a logon task and starts an update check;
 * gathering then begins only when the update dialog answers No or Abort. InitializeWorkingData
 * builds the engine rows, then GetRemoteDisplayInfo starts display discovery by AppMode. Discovery
 * events restart one-shot timers, so the completion passes run only once results stop arriving.
 * DisplayDiscoveryComplete queries the service and can lead on to replace or remove dialogs, which
 * finish by calling InitializeWorkingData again. UceDevices is shared by thread-pool tasks, timer
 * callbacks and the dispatcher, so most changes to it go through Dispatcher.Invoke.
 */
using NordaVex;
using MiveLor.Helpers.AutoDiscover;

using FlexCare.ErrorHandling;
using FlexCare.Helpers;
using FlexCare.SqlHelper;
using FlexCare.VersionInfo;

using Microsoft.Win32.TaskScheduler;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

using Message = System.Windows.MessageBox;
using Task = System.Threading.Tasks.Task;
using Action = System.Action;

namespace FlexCare
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window, System.ComponentModel.INotifyPropertyChanged
	{
		/// <summary>
		/// Every member below reaches the shared global state through this one reference: display
		/// lists, saved devices, filters, the error log and the silent-run flag.
		/// </summary>
		private GlobalVars GV = GlobalVars.Instance;
		/// <summary>
		/// Passed to the update checks and used to build the release-notes page name.
		/// </summary>
		private Version AssemblyVersion = Assembly.GetExecutingAssembly().GetName().Version;
		/// <summary>
		/// Every ".exe" in the friendly name is removed, so "FlexCare.exe" becomes "FlexCare"; the
		/// result names the folder and file of the release-notes page.
		/// </summary>
		private string ApplicationName = AppDomain.CurrentDomain.FriendlyName.Replace(".exe", string.Empty);
		/// <summary>
		/// Filled in the constructor and shown only in the About box.
		/// </summary>
		private string BuildVersion = string.Empty;
		private PageEULA PageEULA;
		/// <summary>
		/// Base address shared by the automatic update check, the manual update check and the
		/// release-notes link.
		/// </summary>
		private const string AuRootUrl = "https://flexfiles.crestron.example/tools";
		private AutoUpdateDialog AuDialog;
		/// <summary>
		/// Read by Displays_CollectionChanged: Manual puts each found display straight into
		/// UceDevices, while Auto stages it in ZoomDisplays for the user to pick from.
		/// </summary>
		private DisplayDiscoveryType DiscoverType = DisplayDiscoveryType.Manual;
		/// <summary>
		/// Rows of the device grid. Adds and removes made off the UI thread are wrapped in
		/// Dispatcher.Invoke because the grid observes this collection.
		/// </summary>
		private ObservableCollection<BaseModelInfo> _UceDevices = new ObservableCollection<BaseModelInfo>();
		/// <summary>
		/// Staging list for auto-discovered displays. ZoomDiscoveryComplete copies it into a picker
		/// dialog before anything reaches UceDevices.
		/// </summary>
		private List<BaseModelInfo> _ZoomDisplays = new List<BaseModelInfo>();
		/// <summary>
		/// One-shot timer whose callback is DisplayDiscoveryComplete. Each new find calls Change,
		/// which pushes the due time later, so the pass runs once discovery has gone quiet.
		/// </summary>
		private Timer timerDisplayDiscovery;
		/// <summary>
		/// One-shot timer that closes the window in silent mode. Callers reset it to 15 s, or to 60
		/// s while a replace dialog may be open.
		/// </summary>
		private Timer timerSqlDevicePolling;
		/// <summary>
		/// One-shot timer whose callback is ZoomDiscoveryComplete. It is armed for 8 s on first use
		/// and reset to 5 s after that.
		/// </summary>
		private Timer timerZoomDisplayDiscovery;
		/// <summary>
		/// The engine's own record. InitializeWorkingData replaces it, its AppMode picks the
		/// discovery branch, and its GetUceChildDeviceInfo builds every child row.
		/// </summary>
		private BaseModelInfo UceDevice = new BaseModelInfo();
		private FlexUpdateProgress Progress = new FlexUpdateProgress();
		private RemoteDisplayInfo RemoteDisplays = new RemoteDisplayInfo();
		private UC2DeviceInfo Uc2Displays;

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// With no argument, CallerMemberName supplies the calling member's name. The setters below
		/// pass their names explicitly and raise the event even when the value has not changed.
		/// </summary>
		protected virtual void RaisePropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string PropertyName = null)
		{
			PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(PropertyName));
		}

		/// <summary>
		/// Stores display information retrieved from Flex
		/// </summary>
		public ObservableCollection<BaseModelInfo> UceDevices
		{
			get { return this._UceDevices; }
			set
			{
				this._UceDevices = value;
				RaisePropertyChanged("UceDevices");
			}
		}

		public List<BaseModelInfo> ZoomDisplays
		{
			get { return this._ZoomDisplays; }
			set
			{
				this._ZoomDisplays = value;
				RaisePropertyChanged("ZoomDisplays");
			}
		}

		private bool _ProgressIsVisible = false;
		/// <summary>
		/// Paired with MainDataShow and almost always set to its opposite, so the busy view and the
		/// device view swap places.
		/// </summary>
		public bool ProgressIsVisible
		{
			get { return this._ProgressIsVisible; }
			set
			{
				this._ProgressIsVisible = value;
				RaisePropertyChanged("ProgressIsVisible");
			}
		}

		private ZTrackShip _sqlZtrkDeviceDetails = null;

		/// <summary>
		/// The subscription header row. SetFoundDevices compares every result row's SubscriptionId
		/// with this one's to decide Active versus Inactive and to flag conflicts.
		/// </summary>
		public ZTrackShip SqlZtrkDeviceDetails
		{
			get { return this._sqlZtrkDeviceDetails; }
			set
			{
				this._sqlZtrkDeviceDetails = value;
				RaisePropertyChanged("SqlZtrkDeviceDetails");
			}
		}

		private ZSerialGlobal _sqlZserDeviceDetails = null;

		public ZSerialGlobal SqlZserDeviceDetails
		{
			get { return this._sqlZserDeviceDetails; }
			set
			{
				this._sqlZserDeviceDetails = value;
				RaisePropertyChanged("SqlZserDeviceDetails");
			}
		}

		private string _PopUpHeader = string.Empty;

		/// <summary>
		/// PopUpHeader, PopUpMessage and PopUpIsOpen are set together to show a message and are
		/// cleared together by btnMessagePopOk_Click.
		/// </summary>
		public string PopUpHeader
		{
			get { return this._PopUpHeader; }
			set
			{
				this._PopUpHeader = value;
				RaisePropertyChanged("PopUpHeader");
			}
		}

		private string _PopUpMessage = string.Empty;

		public string PopUpMessage
		{
			get { return this._PopUpMessage; }
			set
			{
				this._PopUpMessage = value;
				RaisePropertyChanged("PopUpMessage");
			}
		}
		private bool _PopUpIsOpen = false;

		public bool PopUpIsOpen
		{
			get { return this._PopUpIsOpen; }
			set
			{
				this._PopUpIsOpen = value;
				RaisePropertyChanged("PopUpIsOpen");
			}
		}

		private bool _DiscoverMenuOpen = false;

		/// <summary>
		/// Mirrors popRefreshMenu.IsOpen; SetRefreshMenu keeps the two in step.
		/// </summary>
		public bool DiscoverMenuOpen
		{
			get { return this._DiscoverMenuOpen; }
			set
			{
				this._DiscoverMenuOpen = value;
				RaisePropertyChanged("DiscoverMenuOpen");
			}
		}

		private bool _HasSubscriptionId = false;

		/// <summary>
		/// DisplayDiscoveryComplete sets this from the header row's SubscriptionId, and
		/// SetFoundDevices sets it from the device rows.
		/// </summary>
		public bool HasSubscriptionId
		{
			get { return this._HasSubscriptionId; }
			set
			{
				this._HasSubscriptionId = value;
				RaisePropertyChanged("HasSubscriptionId");
			}
		}

		private bool _HasSubscriptionConflict = false;

		public bool HasSubscriptionConflict
		{
			get { return this._HasSubscriptionConflict; }
			set
			{
				this._HasSubscriptionConflict = value;
				RaisePropertyChanged("HasSubscriptionConflict");
			}
		}

		private bool _FoundComponentSelected = false;

		public bool FoundComponentSelected
		{
			get { return this._FoundComponentSelected; }
			set
			{
				this._FoundComponentSelected = value;
				RaisePropertyChanged("FoundComponentSelected");
			}
		}

		private bool _AssignedComponentSelected = false;

		public bool AssignedComponentSelected
		{
			get { return this._AssignedComponentSelected; }
			set
			{
				this._AssignedComponentSelected = value;
				RaisePropertyChanged("AssignedComponentSelected");
			}
		}

		private bool _MainDataShow = false;

		public bool MainDataShow
		{
			get { return this._MainDataShow; }
			set
			{
				this._MainDataShow = value;
				RaisePropertyChanged("MainDataShow");
			}
		}

		private bool _AppModeZoom = false;

		public bool AppModeZoom
		{
			get { return this._AppModeZoom; }
			set
			{
				this._AppModeZoom = value;
				RaisePropertyChanged("AppModeZoom");
			}
		}

		/// <summary>
		/// Runs on the UI thread, so the SynchronizationContext captured here is the one later code
		/// uses to post work back to the window.
		/// </summary>
		public MainWindow()
		{
			InitializeComponent();

			Version ver = Assembly.GetExecutingAssembly().GetName().Version;
			BuildVersion = string.Format("{0}.{1}.{2}.{3}", ver.Major, ver.Minor, ver.Build, ver.Revision);

			this.GV.uiContext = SynchronizationContext.Current;
			// Both handlers are attached before any discovery can start, so no found device is
			// missed.
			this.GV.DiscoveredDisplays.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(Displays_CollectionChanged);
			AutoDiscovery.OnDeviceDiscovered += new EventHandler<DiscoveredDeviceEventArgs>(AutoDiscovery_OnDeviceDiscovered);


			// The grid is bound to the live collection before any rows exist;
			// InitializeWorkingData later detaches it and DisplayDiscoveryComplete reattaches it.
			UceDevicesGrid.ItemsSource = UceDevices;
			// A fresh holder on each start. DisplayDiscoveryComplete and MainWindow_OnClosed save
			// it through LocalDeviceInfo.SetFlexCareInfo.
			GV.FlexCareDiscoveredInfo = new FlexCareLocalInfo();



			// Network reach is tested before either branch, so the flag is set before any REST
			// call is made.
			this.InitializeConfigData();

			// Silent mode skips the license page and stays hidden, minimized and out of the
			// taskbar. The run ends when SqlDevicePollingComplete closes the window.
			if (this.GV.RunSilent)
			{
				this.BorderThickness = new Thickness(0);
				ShowInTaskbar = false;
				this.Hide();
				WindowState = WindowState.Minimized;
				this.InitializeWorkingData();
			}
			else
			{
				this.Show();
				// The page is created only once; the agreement handler is attached afterwards.
				frameEula.Content = PageEULA ?? (PageEULA = new PageEULA());
				PageEULA.LicenseAgreeEvent += new EventHandler<bool>(PageEULA_LicenseAgreeEvent);
			}
		}

		/// <summary>
		/// The choice is stored either way. Only agreement goes on to create the logon task and run
		/// the update check; declining starts nothing further here.
		/// </summary>
		private async void PageEULA_LicenseAgreeEvent(object sender, bool e)
		{
			FlexCareRegistry.SetEulaAgreement(e);

			if (e)
			{
				CreateTaskSchedule();
				await AuUpdateCheck();
			}
		}

		[STAThread]
		private async Task AuUpdateCheck()
		{
			// A new dialog is made for each check, and its result handler is attached before the
			// check starts so the answer is not lost.
			this.AuDialog = new AutoUpdateDialog();
			this.AuDialog.AutoUpdateDialogEvent += new EventHandler<System.Windows.Forms.DialogResult>(AuDialog_AutoUpdateDialogEvent);

			await Task.Run(() =>
			{
				// The check runs on a thread-pool thread, so the result event may arrive off the
				// UI thread; the handler below marshals back through the Dispatcher.
				this.AuDialog.CheckForUpdateAuto(AssemblyVersion, AppDomain.CurrentDomain, AuRootUrl);
			});
		}

		private void AuDialog_AutoUpdateDialogEvent(object sender, System.Windows.Forms.DialogResult e)
		{
			// Only No and Abort start data gathering, through the Dispatcher because the event may
			// come from a worker thread. Any other result does nothing here.
			switch (e)
			{
				case System.Windows.Forms.DialogResult.No:
				case System.Windows.Forms.DialogResult.Abort:
					this.Dispatcher.Invoke(new Action(() => this.InitializeWorkingData()));
					break;
			}
		}

		private void MainWindow_OnClosed(object sender, System.EventArgs e)
		{
			// Saves the gathered device info before anything else so it is kept even when no log
			// is written.
			LocalDeviceInfo.SetFlexCareInfo(this.GV.FlexCareDiscoveredInfo);

			var path = Path.Combine(Path.GetPathRoot(Environment.SystemDirectory), "Progra~1", "Crestron", "CCS400", "User", "Logs");

			// The error log is written as indented JSON only when the logs folder already exists
			// and the log holds errors. An existing file is overwritten.
			if (Directory.Exists(path))
			{
				var fileName = Path.Combine(path, "FlexCareError.log");

				if (this.GV.ErrorLog.HasErrors)
				{
					File.WriteAllText(fileName, Newtonsoft.Json.JsonConvert.SerializeObject(this.GV.ErrorLog, Newtonsoft.Json.Formatting.Indented));
				}
			}

			Application.Current.Shutdown();
		}

		private void InitializeConfigData()
		{
			try
			{
				// If the check throws, the exception goes to both the in-app error log and the
				// event log, and NetworkConnectionValid keeps whatever value it already had.
				this.GV.NetworkConnectionValid = SqlRestApi.HttpValid();
			}
			catch (Exception ex)
			{
				this.GV.ErrorLog.Add(ex, "InitializeConfig Exception");
				EventLogger.GenerateEvent(ex, "Initialize Config Exception");
			}
		}

		/// <summary>
		/// Full rebuild used at start, on refresh and after every replace or remove. Everything
		/// gathered before is cleared first so a rerun starts from empty lists.
		/// </summary>
		private void InitializeWorkingData()
		{
			LocalDeviceInfo.ClearAllDevices();
			LocalDeviceInfo.GetSavedFlexDevices();

			ProgressIsVisible = true;
			GV.ConnectionTestMsg = "Gathering Flex System Information";

			this.GV.ManualDisplays.Clear();
			this.GV.DiscoveredDisplays.Clear();
			this.ZoomDisplays.Clear();
			HasSubscriptionId = false;
			// The grid is detached while its rows are rebuilt; DisplayDiscoveryComplete attaches
			// it again at the end of the pass.
			UceDevicesGrid.ItemsSource = null;
			UceDevices.Clear();
			var FlexDevInfo = this.UceDevice.UcModelInfo();

			// With no model info, or a model of NONE, the user is warned; pressing OK shuts the
			// application down.
			if (FlexDevInfo == null || FlexDevInfo.DeviceInfo.ModelType == UcModel.NONE)
			{
				MessageBoxResult response = System.Windows.MessageBox.Show(this,
					"Flex UC-Engine not detected.\r\nThe Flex Information Gathering Tool is designed to only run on a Flex UC-ENGINE\r\n\r\nPlease contact Crestron Support for further information.", "UC-Engine Not Detected", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.No);
				if (response == MessageBoxResult.OK)
				{
					Application.Current.Shutdown();
				}
			}

			// The engine lookup runs off the UI thread. The engine row and AppModeZoom are applied
			// through Dispatcher.Invoke because UceDevices feeds the grid.
			var UceTask = Task.Run(() =>
			{
				GV.GetUcEngineInfo(FlexDevInfo);
				this.UceDevice = this.UceDevice.GetUceDeviceInfo(FlexDevInfo);

				if (this.UceDevice != null)
				{
					this.Dispatcher.Invoke(new Action(() =>
					{
						AppModeZoom = this.UceDevice.AppMode == UcAppMode.Zoom;

						UceDevices.Add(this.UceDevice);
						LocalDeviceInfo.AddDevice(this.UceDevice);
					}));
				}
			});

			// Scheduled on the caller's synchronization context, which is the UI thread for every
			// caller here, so UceDevices is changed directly. Each named command result adds a
			// child row only when it is non-null.
			UceTask.ContinueWith(t =>
			{
				HdConv HdConvInfo = (HdConv)GV.UceInfoCommands.FirstOrDefault(c => c.Name == "HdConvVer").Result;

				if (HdConvInfo != null)
				{
					var VidIngest = this.UceDevice.GetUceChildDeviceInfo(HdConvInfo);
					UceDevices.Add(VidIngest);
					LocalDeviceInfo.AddDevice(VidIngest);
				}

				UcPr VidExt = (UcPr)GV.UceInfoCommands.FirstOrDefault(c => c.Name == "UcPrInfo").Result;

				if (VidExt != null)
				{
					var VidPr = this.UceDevice.GetUceChildDeviceInfo(VidExt);
					UceDevices.Add(VidPr);
					LocalDeviceInfo.AddDevice(VidPr);
				}

				CameraInfo VidCam = (CameraInfo)GV.UceInfoCommands.FirstOrDefault(c => c.Name == "CameraInfo").Result;

				UcSb AudDev = (UcSb)GV.UceInfoCommands.FirstOrDefault(c => c.Name == "UcSbInfo").Result;

				if (AudDev != null)
				{
					var AudPr = this.UceDevice.GetUceChildDeviceInfo(AudDev);
					UceDevices.Add(AudPr);
					LocalDeviceInfo.AddDevice(AudPr);
				}

				// Display discovery starts only after the engine row exists, because the branch
				// taken there depends on UceDevice.AppMode.
				GetRemoteDisplayInfo();

			}, TaskScheduler.FromCurrentSynchronizationContext());
		}

		private void GetRemoteDisplayInfo()
		{
			// In Teams mode, displays come from the remote client list. The discovery timer is
			// armed first: 5 s when it is created, 2 s when an existing timer is reused.
			if (this.UceDevice.AppMode == UcAppMode.Teams)
			{

				if (timerDisplayDiscovery == null)
				{
					this.timerDisplayDiscovery = new Timer(new System.Threading.TimerCallback(DisplayDiscoveryComplete), null, 5000, System.Threading.Timeout.Infinite);
				}
				else
				{
					this.timerDisplayDiscovery.Change(2000, System.Threading.Timeout.Infinite);
				}

				List<DisplayClientData> RemoteDisplayList = null;

				var DisplayCompleteTask = Task.Run(() =>
				{
					// Fetched on a thread pool thread; the continuation below runs on the captured
					// UI context.
					RemoteDisplayList = new List<DisplayClientData>(this.RemoteDisplays.GetClientList());
				});

				DisplayCompleteTask.ContinueWith(t =>
				{
					if (t.IsCompleted)
					{
						foreach (DisplayClientData item in RemoteDisplayList)
						{
							// An entry named exactly "UC-2" is read into Uc2Displays. Any other
							// entry whose name is in RemDisplayFilter adds its IP to
							// ManualDisplays for direct probing.
							if (item.Name == "UC-2")
							{
								this.Uc2Displays = new UC2DeviceInfo();
								this.Uc2Displays.GetDeviceInfo(item);
							}
							else
							{
								if (this.GV.RemDisplayFilter.Contains(item.Name))
								{
									this.GV.ManualDisplays.Add(item.IP);
								}
							}
						}

						DiscoverType = DisplayDiscoveryType.Manual;
						DiscoverManualDisplays();
					}
				}, TaskScheduler.FromCurrentSynchronizationContext());
			}
			else
			{
				// In Zoom mode, saved devices are tried first: a device is kept when its model
				// begins with any filter entry, case-insensitively. For example, filter "ab-"
				// matches model "AB-100".
				if (this.UceDevice.AppMode == UcAppMode.Zoom)
				{
					ZoomDisplays.Clear();
					List<FlexCareLocalDevice> Rooms = this.GV.FlexCareSavedDevices, devices;
					if (Rooms != null)
						devices = Rooms.Where(a => this.GV.RemDisplayFilter.Any(b => a.Model.ToUpper().StartsWith(b.ToUpper()))).ToList();
					else
						devices = null;

					// Saved matches are probed by address under Manual mode. With none, the
					// network is searched under Auto mode and the results go to the picker dialog
					// instead.
					if (devices?.Count > 0)
					{
						foreach (var item in devices)
						{
							this.GV.ManualDisplays.Add(item.IpAddress);
						}

						if (timerDisplayDiscovery == null)
						{
							this.timerDisplayDiscovery = new Timer(new System.Threading.TimerCallback(DisplayDiscoveryComplete), null, 5000, System.Threading.Timeout.Infinite);
						}
						else
						{
							this.timerDisplayDiscovery.Change(2000, System.Threading.Timeout.Infinite);
						}

						DiscoverType = DisplayDiscoveryType.Manual;
						DiscoverManualDisplays();
					}
					else
					{
						if (timerZoomDisplayDiscovery == null)
						{
							this.timerZoomDisplayDiscovery = new Timer(new System.Threading.TimerCallback(ZoomDiscoveryComplete), null, 8000, System.Threading.Timeout.Infinite);
						}
						else
						{
							this.timerZoomDisplayDiscovery.Change(5000, System.Threading.Timeout.Infinite);
						}

						DiscoverType = DisplayDiscoveryType.Auto;
						AutoDiscovery.Discover();
					}
				}
			}
		}

		/// <summary>
		/// Runs without being awaited. Each address is probed 20 ms after the previous one, and
		/// results come back only through OnDeviceDiscovered.
		/// </summary>
		private void DiscoverManualDisplays()
		{
			Task.Run(async () =>
			{
				var AddressList = await this.GV.GetManualIpList();
				foreach (IPAddress A in AddressList)
				{
					AutoDiscovery.Discover(A);
					Thread.Sleep(20);
				}
			});
		}

		/// <summary>
		/// Use by AutoDiscovery
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void AutoDiscovery_OnDeviceDiscovered(object sender, DiscoveredDeviceEventArgs e)
		{
			// Only devices with a model name that is a member of RemDisplayFilter are passed on.
			// This is a test on the whole name, unlike the prefix match used for saved Zoom
			// devices.
			if (!string.IsNullOrWhiteSpace(e.Device.ModelName))
			{
				if (this.GV.RemDisplayFilter.Contains(e.Device.ModelName))
				{
					this.GV.AddDiscoveredDisplays(e.Device);
				}
			}
		}

		private void Displays_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			// Clear raises a Reset with NewItems null, so the clears in InitializeWorkingData and
			// btnRefreshPanels_Click do not reach the loop.
			if (e.NewItems?.Count > 0)
			{
				var DevicesList = e.NewItems.Cast<DiscoveredDevice>().ToList();

				if (DevicesList != null)
				{
					foreach (DiscoveredDevice D in DevicesList)
					{
						// Each find pushes the completion pass another 5 s out. For example, finds
						// at 0 s, 1 s and 3 s make DisplayDiscoveryComplete run at about 8 s.
						if (this.DiscoverType == DisplayDiscoveryType.Manual)
						{
							if (timerDisplayDiscovery == null)
							{
								this.timerDisplayDiscovery = new Timer(new System.Threading.TimerCallback(DisplayDiscoveryComplete), null, 5000, System.Threading.Timeout.Infinite);
							}
							else
							{
								this.timerDisplayDiscovery.Change(5000, System.Threading.Timeout.Infinite);
							}

							// A device already listed with the same serial and model is skipped,
							// so repeated probe replies do not make duplicate rows.
							if (!UceDevices.Any(a => a.SerialNumber == D.SerialNumber && a.ModelName == D.ModelName))
							{
								var Remote = this.UceDevice.GetUceChildDeviceInfo(D);
								Remote.Enable = true;
								UceDevices.Add(Remote);
								LocalDeviceInfo.AddDevice(Remote);
							}
						}
						else if (this.DiscoverType == DisplayDiscoveryType.Auto)
						{
							if (timerZoomDisplayDiscovery == null)
							{
								this.timerZoomDisplayDiscovery = new Timer(new System.Threading.TimerCallback(ZoomDiscoveryComplete), null, 8000, System.Threading.Timeout.Infinite);
							}
							else
							{
								this.timerZoomDisplayDiscovery.Change(5000, System.Threading.Timeout.Infinite);
							}

							var Remote = this.UceDevice.GetUceChildDeviceInfo(D);
							ZoomDisplays.Add(Remote);
						}
					}
				}
			}
		}

		/// <summary>
		/// Timer callback. The picker is a WPF window, which needs an STA thread, so a dedicated
		/// thread is made for it. With nothing staged, the thread does nothing.
		/// </summary>
		private void ZoomDiscoveryComplete(object o)
		{
			var ThreadUpdates = new Thread(() =>
			{
				if (ZoomDisplays.Count > 0)
				{
					// A copy is given to the dialog, so the user's choices do not change
					// ZoomDisplays.
					var foundDevices = new ObservableCollection<BaseModelInfo>(ZoomDisplays);

					foreach (BaseModelInfo item in foundDevices)
					{
						// Each staged display starts ticked or unticked to match an existing row
						// whose model begins with the staged model, case-insensitively.
						var found = UceDevices.FirstOrDefault(a => a.ModelName.ToUpper().StartsWith(item.ModelName.ToUpper()));

						if (found != null)
							item.Enable = found.Enable;
					}

					ZoomDisplayDiscovery displayDiscovery = new ZoomDisplayDiscovery(foundDevices);
					if (displayDiscovery.ShowDialog() == true)
					{
						if (foundDevices?.Count > 0)
						{
							// Confirming the dialog arms the completion pass, which then merges
							// and queries everything.
							if (timerDisplayDiscovery == null)
							{
								this.timerDisplayDiscovery = new Timer(new System.Threading.TimerCallback(DisplayDiscoveryComplete), null, 5000, System.Threading.Timeout.Infinite);
							}
							else
							{
								this.timerDisplayDiscovery.Change(5000, System.Threading.Timeout.Infinite);
							}

							foreach (BaseModelInfo item in foundDevices)
							{
								// A row matches when its model begins with the staged model and
								// its serial is equal. An unticked match is flagged
								// PreviouslyRegistered; a ticked display with no match is added as
								// a new row.
								BaseModelInfo found = UceDevices.FirstOrDefault(a => a.ModelName.ToUpper().StartsWith(item.ModelName.ToUpper()) && a.SerialNumber == item.SerialNumber);
								Dispatcher.Invoke(new Action(() =>
								{
									if (found != null && !item.Enable)
									{
										found.PreviouslyRegistered = true;
									}
									else
									{
										if (found == null && item.Enable)
										{
											UceDevices.Add(item);
											LocalDeviceInfo.AddDevice(item);
										}
									}
								}));
							}
						}
					}
					else
					{
						Dispatcher.Invoke(new Action(() =>
						{
							// Cancelling skips the completion pass and just shows the current
							// data.
							ProgressIsVisible = false;
							MainDataShow = true;
						}));
					}
				}
			});

			ThreadUpdates.SetApartmentState(ApartmentState.STA);
			ThreadUpdates.Start();
		}

		/// <summary>
		/// Timer callback on a thread pool thread, so changes to UceDevices go through
		/// Dispatcher.Invoke. It merges saved devices, queries the service, fills missing serials,
		/// then moves on to a replacement check or a silent close.
		/// </summary>
		private async void DisplayDiscoveryComplete(object o)
		{
			// The serials sent to the service: every row with a non-empty serial, plus each saved
			// active device added below.
			List<string> deviceSerialList = UceDevices.Where(x => !string.IsNullOrEmpty(x.SerialNumber))?.Select(a => a.SerialNumber).ToList();
			FlexCareLocalDevice regDeviceToRemove = null;
			BaseModelInfo regDeviceToAdd = null;

			if (GV.FlexCareSavedDevices?.Count > 0)
			{
				// Saved devices of type Brkt are left out of the merge.
				var localDevices = GV.FlexCareSavedDevices.Where(a => a.DeviceType != DeviceType.Brkt.ToString()).ToList();

				foreach (var device in localDevices)
				{
					if (!UceDevices.Any(a => a.SerialNumber == device.SerialNumber))
					{
						// A saved device marked active but not found on this run is rebuilt from
						// its saved fields as a placeholder of its type and flagged
						// PreviouslyRegistered, so CheckPanelReplacments can treat it as an old
						// device.
						if (device.FlexCare.Equals("active", StringComparison.OrdinalIgnoreCase))
						{
							BaseModelInfo updatedBase = null;
							object newDevice = null;

							deviceSerialList.Add(device.SerialNumber);

							if (device.DeviceType == DeviceType.TouchPanel.ToString())
							{
								DiscoveredDevice newPanel = new DiscoveredDevice(new IPAddress(0), string.Empty, device.Model, string.Empty);
								newPanel.SerialNumber = device.SerialNumber;
								newPanel.ModelName = device.Model;
								newDevice = newPanel;
							}
							else if (device.DeviceType == DeviceType.VideoIngest.ToString())
							{
								HdConv newHdConv = new HdConv();
								newHdConv.Model = device.Model;
								newHdConv.ModelNumber = device.ModelNumber;
								newDevice = newHdConv;
							}
							else if (device.DeviceType == DeviceType.Audio.ToString())
							{
								UcSb newUcSb = new UcSb();
								newUcSb.Model = device.Model;
								newUcSb.ModelNum = device.ModelNumber;
								newDevice = newUcSb;
							}
							else if (device.DeviceType == DeviceType.VideoExtender.ToString())
							{
								UcPr newUcPr = new UcPr();
								newUcPr.Model = device.Model;
								newDevice = newUcPr;
							}

							updatedBase = UceDevice.GetUceChildDeviceInfo(newDevice);
							updatedBase.PreviouslyRegistered = true;

							Dispatcher.Invoke(new Action(() => UceDevices.Add(updatedBase)));
							newDevice = null;
						}
						else
						{
							// A saved touch panel that was not found and is not active is paired
							// with the first listed panel that has a different serial. Only the
							// last such pairing in the loop is kept.
							if (device.DeviceType.Equals(DeviceType.TouchPanel.ToString(), StringComparison.InvariantCultureIgnoreCase))
							{
                                regDeviceToRemove = device;
							    var devicePanels = UceDevices.Where(a => a.DeviceType == DeviceType.TouchPanel)?.ToList();

								if (devicePanels?.Count > 0)
								{
									regDeviceToAdd = devicePanels.FirstOrDefault(a => a.SerialNumber != device.SerialNumber);
								}
							}
						}
					}
				}
			}

            if (regDeviceToRemove != null)
            {
                LocalDeviceInfo.SwapDevice(regDeviceToRemove, regDeviceToAdd);
            }

			// Runs after the merge so the placeholders' serials are part of the query.
			await SqlSearchAllUceDevices(deviceSerialList, UceDevice.SerialNumber);

			// When the service could not be reached, the subscription header falls back to the
			// copy saved locally by WriteSubscriptionInfo.
			if (GV.SqlConnectError)
			{
				try
				{
					SqlZtrkDeviceDetails = LocalDeviceInfo.ReadSubscriptionInfo();
				}
				catch (Exception x)
				{
					Console.WriteLine(@"Local Subscription Info Reading Error: " + x.Message);
				}
			}

			Dispatcher.Invoke(new Action(() =>
			{
				UceDevicesGrid.ItemsSource = UceDevices;
				UceDevicesGrid.Items.Refresh();
				HasSubscriptionId = !string.IsNullOrEmpty(SqlZtrkDeviceDetails?.SubscriptionId);
            }));

			// Rows still lacking a serial take one from the locally discovered info. The match is
			// an upper-cased saved model that contains the row's ModelName as written.
			List<BaseModelInfo> nonSerialDevices = UceDevices.Where(a =>
				string.IsNullOrEmpty(a.SerialNumber))?.ToList();
			foreach (BaseModelInfo D in nonSerialDevices)
			{
				try
				{
					if (GV.FlexCareDiscoveredInfo.DeviceInfo.Count > 0)
					{
						var foundKey = GV.FlexCareDiscoveredInfo.DeviceInfo?.FirstOrDefault(a =>
							(a.Model?.ToUpper().Contains(D.ModelName) ?? false));

						if (foundKey != null)
						{
							D.SerialNumber = foundKey.SerialNumber;
						}
					}
				}
				catch (Exception x)
				{
					Console.WriteLine(@"Local device serial number search Error: " + x.Message);
				}
			}

			ProgressIsVisible = false;
			MainDataShow = true;

			// The replacement check needs the service. It runs 3 s later on the UI thread because
			// it may open dialogs.
			if (!GV.SqlConnectError && GV.NetworkConnectionValid)
			{
				Thread.Sleep(3000);

				Dispatcher.Invoke(new Action(() =>
				{
					CheckPanelReplacments();
				}));
			}
			else
			{
				// Without the service, a silent run just schedules its close 15 s later.
				if (GV.RunSilent)
				{
					if (this.timerSqlDevicePolling == null)
					{
						this.timerSqlDevicePolling = new Timer(new TimerCallback(SqlDevicePollingComplete), null, 15000, Timeout.Infinite);
					}
					else
					{
						this.timerSqlDevicePolling.Change(15000, Timeout.Infinite);
					}
				}
			}

			LocalDeviceInfo.SetFlexCareInfo(GV.FlexCareDiscoveredInfo);
		}

		/// <summary>
		/// Called on a thread pool thread, so Close is marshaled to the UI thread. Outside silent
		/// mode the timer does nothing.
		/// </summary>
		private void SqlDevicePollingComplete(object o)
		{
			if (GV.RunSilent)
			{
				Dispatcher.Invoke(new Action(() => Close()));
			}
		}

		/// <summary>
		/// Works out old/new device pairs to offer for subscription transfer. In silent mode the
		/// close timer is reset to 15 s first, so the run ends unless a replace dialog extends it.
		/// </summary>
		private async void CheckPanelReplacments()
		{
			List<BaseModelInfo> newDevices = new List<BaseModelInfo>();
			List<BaseModelInfo> oldDevices = new List<BaseModelInfo>();

			if (GV.RunSilent)
			{
				if (this.timerSqlDevicePolling == null)
				{
					this.timerSqlDevicePolling =
						new Timer(new TimerCallback(SqlDevicePollingComplete), null, 15000, Timeout.Infinite);
				}
				else
				{
					this.timerSqlDevicePolling.Change(15000, Timeout.Infinite);
				}
			}

			// Only rows with a non-zero DeviceType count, and nothing is checked unless at least
			// one of them has an active subscription.
			var deviceList = UceDevices.Where(a => a.DeviceType != 0)?.ToList();

			if (deviceList?.Any(a => a.HasActiveSubscription) == true)
			{
				oldDevices = deviceList.Where(a => a.PreviouslyRegistered)?.ToList();

				foreach (BaseModelInfo D in deviceList)
				{
					// A row is skipped when the discovered local info has its serial and the row
					// is active. Any other row becomes a new-device candidate when an old device
					// shares its type.
					if (this.GV.FlexCareDiscoveredInfo.DeviceInfo.Any(a => a.SerialNumber == D.SerialNumber && D.HasActiveSubscription))
					{
					}
					else
					{
						if (oldDevices.Any(a => a.DeviceType == D.DeviceType))
						{
							// Outside Zoom mode, previously registered rows can be candidates too.
							// In Zoom mode only rows not flagged PreviouslyRegistered qualify.
							if (!(this.UceDevice.AppMode == UcAppMode.Zoom))
							{
								newDevices.Add(D);
							}
							else
							{
								if (!D.PreviouslyRegistered)
								{
									newDevices.Add(D);
								}
							}
						}
					}
				}
			}

			// For example, old panel A, active, and found panel B, inactive, both touch panels,
			// give old {A} and new {B}, so the replace dialog opens. In Zoom mode, old devices
			// with no new ones open the remove dialog instead.
			if ((oldDevices.Count > 0 && newDevices.Count > 0))
			{
				DevicesToSwap devicesToSwap = new DevicesToSwap(newDevices, oldDevices);
				await ReplaceDeviceSubscriptionInfo(devicesToSwap);
			}
			else
			{
				if (oldDevices.Count > 0 && this.UceDevice.AppMode == UcAppMode.Zoom)
				{
					await RemoveDeviceSubscriptionInfo(oldDevices);
				}
			}
			
		}

		/// <summary>
		/// Pairs the lists passed to the replace dialog. It keeps the caller's list references
		/// without copying them.
		/// </summary>
		public class DevicesToSwap
		{
			public List<BaseModelInfo> NewDevices { get; set; }
			public List<BaseModelInfo> OldDevices { get; set; }

			public DevicesToSwap(List<BaseModelInfo> NewDeviceList, List<BaseModelInfo> OldDeviceList)
			{
				NewDevices = NewDeviceList;
				OldDevices = OldDeviceList;
			}
		}

		/// <summary>
		/// Applies service rows to the grid. The header row is picked first so that every later
		/// comparison of SubscriptionId is made against it.
		/// </summary>
		private void SetFoundDevices(List<ZTrackShip> sqlZtrkDeviceDetails)
		{
			if (sqlZtrkDeviceDetails != null)
			{
				if (sqlZtrkDeviceDetails?.Count > 0)
				{
					ZTrackShip AddedConMats =
						sqlZtrkDeviceDetails.FirstOrDefault(a => a.MaterialDescription?.ToUpper().StartsWith(@"UC-BRKT") ?? false);
					if (AddedConMats != null)
					{
						SqlZtrkDeviceDetails = AddedConMats;
						LocalDeviceInfo.WriteSubscriptionInfo(SqlZtrkDeviceDetails);
					}

					foreach (ZTrackShip item in sqlZtrkDeviceDetails)
					{
						// A row is a known device when its material or component description,
						// upper-cased, begins with any filter entry. For this reason filter
						// entries only match when written in upper case.
						bool result = this.GV.ComponentDescriptionFilter.Any(a =>
							(item.MaterialDescription?.ToUpper().StartsWith(a) ?? false) ||
							(item.ComponentDescription?.ToUpper().StartsWith(a) ?? false));

						if (result)
						{
							//Add Item to found Space.
							var device = UceDevices.FirstOrDefault(a => a.SerialNumber == item.SerialNumber);

							if (device != null)
							{
								device.ModelNumber = item.MaterialNumber.ToString();
								device.SerialNumber = item.SerialNumber;
								device.SubscriptionId = item.SubscriptionId;
								// For example, with header subscription "S1", a row in "S2" shows
								// Inactive and is flagged as a conflict. A row with an empty
								// subscription id shows Inactive with no conflict.
								device.SubscriptionActive = item.SubscriptionId == SqlZtrkDeviceDetails?.SubscriptionId
									? item.SubscriptionActive
									: "Inactive";
								device.ModelName = item.MaterialDescription;
								device.MatchedDevice = true;
								device.FlexCareConflict = !string.IsNullOrEmpty(item.SubscriptionId) && item.SubscriptionId != SqlZtrkDeviceDetails?.SubscriptionId;
								Dispatcher.Invoke(new Action(() => { LocalDeviceInfo.AddDevice(device); }));
							}
							else
							{
								device = UceDevices.FirstOrDefault(a => System.Text.RegularExpressions.Regex.Match(item.MaterialDescription, "^" + a.ModelName).Success);

								if (device != null)
								{
									device.ModelNumber = item.MaterialNumber.ToString();
									device.SerialNumber = item.SerialNumber;
									device.SubscriptionId = item.SubscriptionId;
									device.SubscriptionActive = item.SubscriptionId == SqlZtrkDeviceDetails
										?.SubscriptionId ? item.SubscriptionActive : "Inactive";
									device.ModelName = item.MaterialDescription;
									device.MatchedDevice = true;
									device.FlexCareConflict = !string.IsNullOrEmpty(item.SubscriptionId) && item.SubscriptionId != SqlZtrkDeviceDetails?.SubscriptionId;

									Dispatcher.Invoke(new Action(() => { LocalDeviceInfo.AddDevice(device); }));
								}
								else
								{
									// A known device that matches no row is added only when the
									// service reports it active, and its serial cannot be edited.
									if((item.SubscriptionActive?.Equals("active", StringComparison.InvariantCultureIgnoreCase) ?? false))
									{
										var newB = new BaseModelInfo();
										newB.ModelNumber = item.MaterialNumber.ToString();
										newB.SerialNumber = item.SerialNumber;
										newB.SubscriptionId = item.SubscriptionId;
										newB.SubscriptionActive = item.SubscriptionActive;
										newB.ModelName = item.MaterialDescription;
										newB.CanChangeSerial = false;
										newB.MatchedDevice = false;
										Dispatcher.Invoke(new Action(() => {
											if (!UceDevices.Any(a => a.SerialNumber == newB.SerialNumber))
											{
												UceDevices.Add(newB);
												LocalDeviceInfo.AddDevice(newB);
											}
										}));
									}
								}
							}

							// Engine component rows are matched by component serial. A new engine
							// row is added only when no row already has that model name.
							if (item.ComponentDescription?.ToUpper().StartsWith(@"UC-ENGINE") ?? false)
							{
								var engineModel = UceDevices.FirstOrDefault(a => a.SerialNumber == item.ComponentSerial);

								if (engineModel != null)
								{
									engineModel.ModelNumber = item.ComponentMaterial.ToString();
									engineModel.SerialNumber = item.ComponentSerial;
									engineModel.SubscriptionId = item.SubscriptionId;
									engineModel.SubscriptionActive = item.SubscriptionActive;
									engineModel.ModelName = item.ComponentDescription;
									engineModel.CanChangeSerial = false;
									engineModel.MatchedDevice = true;

									Dispatcher.Invoke(new Action(() => { LocalDeviceInfo.AddDevice(engineModel); }));
								}
								else
								{
									engineModel = new BaseModelInfo();
									engineModel.ModelNumber = item.ComponentMaterial.ToString();
									engineModel.SerialNumber = item.ComponentSerial;
									engineModel.SubscriptionId = item.SubscriptionId;
									engineModel.SubscriptionActive = item.SubscriptionActive;
									engineModel.ModelName = item.ComponentDescription;
									engineModel.CanChangeSerial = false;
									engineModel.MatchedDevice = true;
									Dispatcher.Invoke(new Action(() =>
									{
										if (!UceDevices.Any(a => a.ModelName == engineModel.ModelName))
										{
											UceDevices.Add(engineModel);
											LocalDeviceInfo.AddDevice(engineModel);
										}
									}));
								}
							}

							// Rows for this component are matched by model name rather than by
							// serial, and added under the same no-duplicate-name rule.
							if (item.ComponentDescription?.ToUpper().StartsWith(@"HD-CONV-USB-2") ?? false)
							{
								var engineModel = UceDevices.FirstOrDefault(a => a.ModelName == item.ComponentDescription);

								if (engineModel != null)
								{
									engineModel.ModelNumber = item.ComponentMaterial.ToString();
									engineModel.SerialNumber = item.ComponentSerial;
									engineModel.SubscriptionId = item.SubscriptionId;
									engineModel.SubscriptionActive = item.SubscriptionActive;
									engineModel.ModelName = item.ComponentDescription;
									engineModel.CanChangeSerial = false;
									engineModel.MatchedDevice = true;

									Dispatcher.Invoke(new Action(() => { LocalDeviceInfo.AddDevice(engineModel); }));
								}
								else
								{
									engineModel = new BaseModelInfo();
									engineModel.ModelNumber = item.ComponentMaterial.ToString();
									engineModel.SerialNumber = item.ComponentSerial;
									engineModel.SubscriptionId = item.SubscriptionId;
									engineModel.SubscriptionActive = item.SubscriptionActive;
									engineModel.ModelName = item.ComponentDescription;
									engineModel.CanChangeSerial = false;
									engineModel.MatchedDevice = true;
									Dispatcher.Invoke(new Action(() =>
									{
										if (!UceDevices.Any(a => a.ModelName == engineModel.ModelName))
										{
											UceDevices.Add(engineModel);
											LocalDeviceInfo.AddDevice(engineModel);
										}
									}));
								}
							}

							// Any row whose description contains the header marker replaces the
							// header, so the last such row in the result wins.
							if (item.MaterialDescription?.ToUpper().Contains(@"UC-BRKT") ?? false)
							{
								SqlZtrkDeviceDetails = item;

								LocalDeviceInfo.WriteSubscriptionInfo(SqlZtrkDeviceDetails);
							}
						}
						else
						{
							// Rows outside the filter only update a row with the same serial and
							// are never added.
							var device = UceDevices.FirstOrDefault(a => a.SerialNumber == item.SerialNumber);

							if (device != null)
							{
								device.ModelNumber = item.MaterialNumber.ToString();
								device.SerialNumber = item.SerialNumber;
								device.SubscriptionId = item.SubscriptionId;
								device.SubscriptionActive = item.SubscriptionId == SqlZtrkDeviceDetails?.SubscriptionId
									? item.SubscriptionActive
									: "Inactive";
								device.ModelName = item.MaterialDescription;
								device.MatchedDevice = true;
								device.FlexCareConflict = !string.IsNullOrEmpty(item.SubscriptionId) && item.SubscriptionId != SqlZtrkDeviceDetails?.SubscriptionId;
								Dispatcher.Invoke(new Action(() => { LocalDeviceInfo.AddDevice(device); }));
							}

							if (item.MaterialDescription?.ToUpper().Contains(@"UC-BRKT") ?? false)
							{
								SqlZtrkDeviceDetails = item;

								if (device != null)
									device.CanChangeSerial = false;
								LocalDeviceInfo.WriteSubscriptionInfo(SqlZtrkDeviceDetails);
							}
						}
					}

					// Both flags are recomputed once, after all rows have been applied.
					this.HasSubscriptionConflict = UceDevices.Any(a => a.FlexCareConflict);
					this.HasSubscriptionId = UceDevices.Any(a => a.HasSubscriptionId);

					LocalDeviceInfo.SetFlexCareInfo(this.GV.FlexCareDiscoveredInfo);
				}
			}
		}

		/// <summary>
		/// Searches only when rows exist and the engine serial is known. The return is false on an
		/// exception, or when a failed search had an empty serial list; every other path returns
		/// null. DisplayDiscoveryComplete does not use the return value.
		/// </summary>
		private async Task<bool?> SqlSearchAllUceDevices(List<string> DeviceSerialList, string UceSerialNum)
		{
			JsonConnectionData connectionData = null;
			SqlRestApi sqlRestApi = new SqlRestApi();

			try
			{
				if (UceDevices.Count > 0)
				{
					if (!string.IsNullOrEmpty(UceSerialNum))
					{
						connectionData =
							await sqlRestApi.HttpPost(SqlRestSearchType.serialNoAssy, UceDevice, DeviceSerialList, UceSerialNum);

						if (connectionData?.Success ?? false)
						{
							SetFoundDevices(connectionData.DataSet);
						}
					}

					if (DeviceSerialList?.Count > 0)
					{
						connectionData = null;
					}
					
					if (connectionData?.Success ?? false)
					{
						connectionData = null;
					}
				}

				return connectionData?.Success;
			}
			catch (Exception x)
			{
				Console.WriteLine(@"Search for All UCE devices Error: " + x.Message);
				this.GV.ErrorLog.Add(x, @"Search for All UCE devices error occurred.");
				return false;
			}
		}

		private async Task<bool?> SqlSearchAllAssignedDevices()
		{
			try
			{
				JsonConnectionData connectionData = null;

				if (UceDevices?.Count > 0)
				{
					SqlRestApi sqlRestApi = new SqlRestApi();

					// Queries every row's serial, including empty ones, and refreshes the rows
					// that match. Unlike SetFoundDevices, it takes SubscriptionActive as returned
					// and leaves conflict flags unchanged.
					connectionData = await sqlRestApi.HttpPost(SqlRestSearchType.serialNo, UceDevice, UceDevices.Select(a => a.SerialNumber).ToList());

					if (connectionData?.Success ?? false)
					{
						if (connectionData.DataSet.Count > 0)
						{
							foreach (ZTrackShip item in connectionData.DataSet)
							{
								var device = UceDevices.FirstOrDefault(a => a.SerialNumber == item.SerialNumber);

								if (device != null)
								{
									device.ModelNumber = item.MaterialNumber.ToString();
									device.SubscriptionActive = item.SubscriptionActive;
									device.SubscriptionId = item.SubscriptionId;
									device.SerialNumber = item.SerialNumber;
									device.ModelName = item.MaterialDescription;
									device.MatchedDevice = true;
									LocalDeviceInfo.AddDevice(device);
								}
							}
						}
					}
				}

				return connectionData?.Success;
			}
			catch (Exception x)
			{
				Console.WriteLine(@"Search for All assigned devices Error: " + x.Message);
				this.GV.ErrorLog.Add(x, @"Search for All assigned devices error occurred.");
				return false;
			}
		}

		/// <summary>
		/// Rows in conflict are removed before the request. The activate call is synchronous, and
		/// on success there is a 2 s wait before the refresh query.
		/// </summary>
		private async Task<bool?> ActivateSubscriptions(List<BaseModelInfo> ActivateList)
		{
			try
			{
				JsonConnectionData connectionData = new JsonConnectionData();

				if (ActivateList.Count > 0)
				{
					SqlRestApi sqlRestApi = new SqlRestApi();

					var nonConflictList = ActivateList.Where(a => !a.FlexCareConflict)?.ToList();

					if (nonConflictList?.Count > 0)
					{
						JsonPostActivate postBody = sqlRestApi.BuildPostActivate(nonConflictList, null, SqlZtrkDeviceDetails, true);
						connectionData = sqlRestApi.HttpPostActivate(SqlRestSearchType.subscriptionActivate, UceDevice, postBody);

						if (connectionData?.Success ?? false)
						{
							Thread.Sleep(2000);
							await SqlSearchAllAssignedDevices();
						}
					}
					
				}

				// When nothing was sent, this is the Success of the newly built
				// JsonConnectionData.
				return connectionData?.Success;
			}
			catch (Exception x)
			{
				this.GV.ErrorLog.Add(x, @"Device Activation Error");
				Console.WriteLine(@"Device Activation Error: " + x.Message);
				return false;
			}
		}

		private void btnRefresh_Click(object sender, RoutedEventArgs e)
		{
			// Teams mode always does a full rebuild. Zoom mode opens or closes the menu offering a
			// full or panels-only refresh.
			if (UceDevice.AppMode == UcAppMode.Teams)
			{
				ProgressIsVisible = true;
				MainDataShow = false;
				this.popRefreshMenu.StaysOpen = false;
				this.InitializeWorkingData();
			}
			else if (UceDevice.AppMode == UcAppMode.Zoom)
			{
				SetRefreshMenu(!DiscoverMenuOpen);
			}
		}

		private void btnRefreshAll_Click(object sender, RoutedEventArgs e)
		{
			ProgressIsVisible = true;
			MainDataShow = false;
			this.SetRefreshMenu(false);

            this.InitializeWorkingData();
		}

		/// <summary>
		/// Keeps the current rows and rediscovers only displays on the network.
		/// ZoomDiscoveryComplete then shows the picker.
		/// </summary>
		private void btnRefreshPanels_Click(object sender, RoutedEventArgs e)
		{
			ProgressIsVisible = true;
			MainDataShow = false;
			this.SetRefreshMenu(false);
			this.GV.ManualDisplays.Clear();
			this.GV.DiscoveredDisplays.Clear();
			this.ZoomDisplays.Clear();

			if (this.timerZoomDisplayDiscovery == null)
			{
				this.timerZoomDisplayDiscovery = new Timer(new System.Threading.TimerCallback(ZoomDiscoveryComplete), null, 8000, System.Threading.Timeout.Infinite);
			}
			else
			{
				this.timerZoomDisplayDiscovery.Change(5000, System.Threading.Timeout.Infinite);
			}

			DiscoverType = DisplayDiscoveryType.Auto;
			AutoDiscovery.Discover();
		}

		private void SetRefreshMenu(bool state)
		{
			DiscoverMenuOpen = state;
			popRefreshMenu.IsOpen = DiscoverMenuOpen;
		}

		/// <summary>
		/// Offers activation for matched rows that are not active. Rows in conflict are listed in
		/// their own dialog and left out of activation.
		/// </summary>
		private async void btnUpdate_Click(object sender, RoutedEventArgs e)
		{
			this.SetRefreshMenu(false);

			var matchedList = UceDevices.Where(a => a.MatchedDevice)?.ToList();

			// The exact-case test here and the case-insensitive test below differ. For example, if
			// all matched rows read "ACTIVE", this check passes, but the inactive list is then
			// empty and the "No devices" message appears.
			if (!matchedList.All(a => a.SubscriptionActive == "Active"))
			{
				var conflictList = matchedList.Where(a => a.FlexCareConflict)?.ToList();

				if (conflictList?.Count > 0)
				{
					DeviceFlexCareConflict conflict = new DeviceFlexCareConflict(conflictList);
					conflict.ShowDialog();
				}

				var inactiveList = UceDevices.Where(a => !a.SubscriptionActive.Equals("active", StringComparison.InvariantCultureIgnoreCase) && !string.IsNullOrEmpty(a.SerialNumber) && !a.FlexCareConflict)?.ToList();

				if (inactiveList?.Count > 0)
				{
					DeviceActivateConfirm activateConfirm = new DeviceActivateConfirm(SqlZtrkDeviceDetails, inactiveList);
					if (activateConfirm.ShowDialog() == true)
					{
						Dispatcher.Invoke(new Action(() =>
						{
							ProgressIsVisible = true;
							MainDataShow = false;
						}));

						// Activation and saving the header run off the UI thread; the continuation
						// restores the device view when they finish.
						var task = Task.Run(async () =>
						{
							await ActivateSubscriptions(inactiveList);
							LocalDeviceInfo.WriteSubscriptionInfo(SqlZtrkDeviceDetails);
						});

						await task.ContinueWith(t =>
						{
							Dispatcher.Invoke(new Action(() =>
							{
								ProgressIsVisible = false;
								MainDataShow = true;
							}));
						}, TaskScheduler.FromCurrentSynchronizationContext());

					}
				}
				else
				{
					this.PopUpHeader = @"Flex Care Activation";
					this.PopUpMessage = @"No devices available for activation";
					this.PopUpIsOpen = true;
				}
			}
			else
			{
				this.PopUpHeader = @"Flex Care Activation";
				this.PopUpMessage = @"No devices available for activation";
				this.PopUpIsOpen = true;
			}
		}

		private void UceDevicesGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			var item = sender as DataGrid;

			if (item != null)
			{
				FoundComponentSelected = item.SelectedItems.Count > 0;
			}
		}

		/// <summary>
		/// Does nothing unless the dialog returns OK with a changed serial. The new serial is
		/// accepted only when the first service row has exactly that serial, and is then offered
		/// through the replace dialog.
		/// </summary>
		private async void SerialNumberEditor(BaseModelInfo baseDevice)
		{
			var deviceDialog = new DeviceEditor(baseDevice);
			bool FoundOnSql = false;
			string ErrorMsg = string.Empty;
			JsonConnectionData jsonConnection = null;
			SqlRestApi sqlRestApi = new SqlRestApi();

			if (deviceDialog.ShowDialog() == true)
			{
				Dispatcher.Invoke(new Action(() =>
				{
					this.ProgressIsVisible = true;
					this.MainDataShow = false;
				}));

				if (!deviceDialog.CurrentDevice.SerialNumber.Equals(deviceDialog.NewDevice.SerialNumber))
				{
					if (baseDevice.DeviceType == DeviceType.TouchPanel)
					{
						var PanelCount = UceDevices.Count(a => a.DeviceType == DeviceType.TouchPanel);

						//Special Case Multiple Panels in Room
						if (PanelCount <= 2)
						{
							jsonConnection = await sqlRestApi.HttpPost(SqlRestSearchType.serialNo, this.UceDevice,
								new List<string>() { deviceDialog.NewSerialNo });

							ZTrackShip subInfo = null;
							subInfo = jsonConnection.DataSet?.Count > 0
								? jsonConnection.DataSet.First()
								: null;

							if (subInfo != null)
							{
								FoundOnSql = subInfo.SerialNumber == deviceDialog.NewSerialNo;

								if (FoundOnSql)
								{
									deviceDialog.NewDevice.SubscriptionActive = subInfo.SubscriptionActive;
									deviceDialog.NewDevice.ModelName = subInfo.MaterialDescription;
									deviceDialog.NewDevice.ModelNumber = subInfo.MaterialNumber.ToString();
									deviceDialog.NewDevice.SubscriptionId = subInfo.SubscriptionId;
									deviceDialog.NewDevice.DeviceType = DeviceType.TouchPanel;

									var DevicesToChange = new DevicesToSwap(
										new List<BaseModelInfo>() { deviceDialog.NewDevice },
										new List<BaseModelInfo>() { baseDevice });
									await ReplaceDeviceSubscriptionInfo(DevicesToChange);
								}
							}
							else
							{

								Dispatcher.Invoke(new Action(() =>
								{
									this.ProgressIsVisible = false;
									this.MainDataShow = true;
								}));
								Message.Show($"Serial number {deviceDialog.NewSerialNo} for device {baseDevice.ModelName}\r\n" +
									"was not found in the Flex Care records.\r\n\r\n" +
									"Please verify serial number and try again.\r\n\r\n" +
									"If serial number is correct, please contact\r\n" +
									"Crestron support for assistance.",
									@"Serial Number Not Found",
									MessageBoxButton.OK, MessageBoxImage.Error);
							}
						}
					}
					else if (baseDevice.DeviceType == DeviceType.VideoIngest)
					{
						ZTrackShip subInfo = null;

						jsonConnection = await sqlRestApi.HttpPost(SqlRestSearchType.serialNo, this.UceDevice,
							new List<string>() { deviceDialog.NewSerialNo });

						subInfo = jsonConnection?.DataSet?.Count > 0
							? jsonConnection.DataSet.First()
							: null;

						if (subInfo != null)
						{
							FoundOnSql = subInfo.SerialNumber == deviceDialog.NewSerialNo;

							if (FoundOnSql)
							{
								deviceDialog.NewDevice.SubscriptionActive = subInfo.SubscriptionActive;
								deviceDialog.NewDevice.ModelName = subInfo.MaterialDescription;
								deviceDialog.NewDevice.ModelNumber = subInfo.MaterialNumber.ToString();
								deviceDialog.NewDevice.SubscriptionId = subInfo.SubscriptionId;

								BaseModelInfo local = null;
								// For video ingest, the old side is the locally saved record with
								// the same model number when one exists, so deactivation uses the
								// locally stored serial instead of the grid row.
								if (this.GV.FlexCareDiscoveredInfo?.DeviceInfo.Count > 0)
								{
									if (this.GV.FlexCareDiscoveredInfo?.DeviceInfo.Any(a => a.DeviceType == DeviceType.VideoIngest.ToString()) == true)
									{
										FlexCareLocalDevice l = this.GV.FlexCareDiscoveredInfo.DeviceInfo.FirstOrDefault(a => a.ModelNumber == subInfo.MaterialNumber.ToString());

										if (l != null)
										{
											local = new BaseModelInfo();
											local.SubscriptionActive = l.FlexCare;
											local.SerialNumber = l.SerialNumber;
											local.ModelName = l.Model;
											local.ModelNumber = l.ModelNumber;
											local.DeviceType = DeviceType.VideoIngest;
										}
										
									}
								}

								var DevicesToChange = new DevicesToSwap(
									new List<BaseModelInfo>() { deviceDialog.NewDevice },
									new List<BaseModelInfo>() { local != null ? local : baseDevice });
								await ReplaceDeviceSubscriptionInfo(DevicesToChange);
							}
						}
						else
						{
							Dispatcher.Invoke(new Action(() =>
							{
								this.ProgressIsVisible = false;
								this.MainDataShow = true;
							}));
							Message.Show($"Serial number {deviceDialog.NewSerialNo} for device {baseDevice.ModelName}\r\n" +
								"was not found in the Flex Care records.\r\n\r\n" +
								"Please verify serial number and try again.\r\n\r\n" +
								"If serial number is correct, please contact\r\n" +
								"Crestron support for assistance.",
								@"Serial Number Not Found",
								MessageBoxButton.OK, MessageBoxImage.Error);
						}
					}
					else
					{
						jsonConnection = await sqlRestApi.HttpPost(SqlRestSearchType.serialNo, this.UceDevice,
							new List<string>() { deviceDialog.NewSerialNo });

						ZTrackShip subInfo = null;
						subInfo = jsonConnection?.DataSet?.Count > 0
							? jsonConnection.DataSet.First()
							: null;

						if (subInfo != null)
						{
							FoundOnSql = subInfo.SerialNumber == deviceDialog.NewSerialNo;

							if (FoundOnSql)
							{
								deviceDialog.NewDevice.SubscriptionActive = subInfo.SubscriptionActive;
								deviceDialog.NewDevice.ModelName = subInfo.MaterialDescription;
								deviceDialog.NewDevice.ModelNumber = subInfo.MaterialNumber.ToString();
								deviceDialog.NewDevice.SubscriptionId = subInfo.SubscriptionId;
								var DevicesToChange = new DevicesToSwap (
									new List<BaseModelInfo>() { deviceDialog.NewDevice },
									new List<BaseModelInfo>() { baseDevice});
								await ReplaceDeviceSubscriptionInfo(DevicesToChange);
							}
						}
						else
						{

							Dispatcher.Invoke(new Action(() =>
							{
								this.ProgressIsVisible = false;
								this.MainDataShow = true;
							}));
							Message.Show($"Serial number {deviceDialog.NewSerialNo} for device {baseDevice.ModelName}\r\n" +
								"was not found in the Flex Care records.\r\n\r\n" +
								"Please verify serial number and try again.\r\n\r\n" +
								"If serial number is correct, please contact\r\n" +
								"Crestron support for assistance.",
								@"Serial Number Not Found",
								MessageBoxButton.OK, MessageBoxImage.Error);
						}
					}
				}
			}
		}

		/// <summary>
		/// The button's DataContext is the grid row. Rows that cannot change their serial are
		/// ignored without a message.
		/// </summary>
		private void btnSerialNumberEdit_Click(object sender, RoutedEventArgs e)
		{
			var item = sender as Button;
			var rowItem = item.DataContext as BaseModelInfo;

			if (rowItem != null && (rowItem?.CanChangeSerial ?? false))
			{
				SerialNumberEditor(rowItem);
			}
		}

		private void UceDevicesGrid_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			var item = sender as DataGrid;
			// Uses the grid's current item. A row that cannot change its serial, or no row at all,
			// gets an information message.
			var rowItem = item.CurrentItem as BaseModelInfo;

			if (rowItem != null && (rowItem?.CanChangeSerial ?? false))
			{
				SerialNumberEditor(rowItem);
			}
			else
			{
				Message.Show($@"Selected device does not support serial number entry.",
					@"Not Supported",
					MessageBoxButton.OK, MessageBoxImage.Information);
			}
		}

		/// <summary>
		/// Returns true whether the dialog is confirmed or cancelled. In silent mode the close
		/// timer is pushed to 60 s so the dialog has time, and the device view is shown while it is
		/// open.
		/// </summary>
		private async Task<bool> ReplaceDeviceSubscriptionInfo(DevicesToSwap DevicesToSwap)
		{
			string command = string.Empty;

			if (GV.RunSilent)
			{
				if (this.timerSqlDevicePolling == null)
				{
					this.timerSqlDevicePolling =
						new Timer(new TimerCallback(SqlDevicePollingComplete), null, 60000, Timeout.Infinite);
				}
				else
				{
					this.timerSqlDevicePolling.Change(60000, Timeout.Infinite);
				}
			}

			Dispatcher.Invoke(new Action(() =>
			{
				ProgressIsVisible = false;
				MainDataShow = true;
			}));

			DeviceReplace deviceAddReplace = new DeviceReplace(SqlZtrkDeviceDetails, DevicesToSwap.OldDevices,
				DevicesToSwap.NewDevices);
			if (deviceAddReplace.ShowDialog() == true)
			{
				ProgressIsVisible = true;
				MainDataShow = false;

				if (GV.RunSilent)
				{
					if (this.timerSqlDevicePolling != null)
					{
						// A due time of -1 is Timeout.Infinite, which stops the close timer while
						// the update runs.
						this.timerSqlDevicePolling.Change(-1, -1);
					}

					GV.ConnectionTestMsg = "Updating Flex Care Device Activation";

					this.Dispatcher.Invoke(new Action(() =>
					{
						this.Progress.Show();
					}));
				}

				var update = Task.Run(async () =>
				{
					try
					{
						// Only the devices ticked in the dialog are deactivated or activated.
						List<BaseModelInfo> oldDevices = DevicesToSwap.OldDevices
							.Where(a => a.AddRemoveDevice)?.ToList();
						List<BaseModelInfo> newDevices = DevicesToSwap.NewDevices
							.Where(a => a.AddRemoveDevice)?.ToList();
						SqlRestApi sqlRestApi = new SqlRestApi();
						var jsonConnection = await sqlRestApi.HttpPost(SqlRestSearchType.subscriptionDeactivate, this.UceDevice,
							oldDevices.Select(a => a.SerialNumber).ToList());

						BaseModelInfo brktDevice = null;

						// A new video-ingest or engine device needs the header row, taken from the
						// grid by its marker in ModelName.
						if (newDevices.Any(a => a.DeviceType == DeviceType.VideoIngest || a.DeviceType == DeviceType.UcEngine))
							brktDevice = UceDevices.First(a => a.ModelName.ToUpper().Contains("UC-BRKT"));

						// The activate request is told whether any old device was active with a
						// subscription id.
						var ActivateDevices = oldDevices.Any(a =>
							a.SubscriptionActive.Equals("active", StringComparison.InvariantCultureIgnoreCase)
							&& !string.IsNullOrEmpty(a.SubscriptionId));

						JsonPostActivate jsonPostActivateBody = sqlRestApi.BuildPostActivate(newDevices, brktDevice, 
							SqlZtrkDeviceDetails, ActivateDevices);

						jsonConnection = sqlRestApi.HttpPostActivate(SqlRestSearchType.subscriptionActivate, this.UceDevice, jsonPostActivateBody);

						Dispatcher.Invoke(new Action(() =>
						{
							foreach (var panel in oldDevices)
							{
								// An old row is removed when its upper-cased ModelName equals the
								// old device's name as stored. A new row is added only when that
								// exact object is not already listed.
								var found = UceDevices.First(a => a.ModelName.ToUpper().Equals(panel.ModelName));
								UceDevices.Remove(found);
								LocalDeviceInfo.RemoveDevice(panel);
							}

							foreach (var panel in newDevices)
							{
								if (!UceDevices.Any(a => a == panel))
								{
									UceDevices.Add(panel);
									LocalDeviceInfo.AddDevice(panel);
								}
							}
						}));

						Thread.Sleep(2000);
						await SqlSearchAllAssignedDevices();
					}
					catch (Exception x)
					{
						Console.WriteLine(x.Message);
					}
				});

				// On the UI thread, saves the info and rebuilds everything, so the grid reflects
				// the service state after the change.
				await update.ContinueWith(t =>
				{
					LocalDeviceInfo.SetFlexCareInfo(GV.FlexCareDiscoveredInfo);
					InitializeWorkingData();
				}, TaskScheduler.FromCurrentSynchronizationContext());
			}

			return true;
		}

		/// <summary>
		/// Same flow as ReplaceDeviceSubscriptionInfo but for removal only. It does not touch the
		/// silent close timer.
		/// </summary>
		private async Task<bool> RemoveDeviceSubscriptionInfo(List<BaseModelInfo> devicesToRemove)
		{
			string command = string.Empty;

			Dispatcher.Invoke(new Action(() =>
			{
				ProgressIsVisible = false;
				MainDataShow = true;
			}));

			DeviceReplace deviceAddReplace = new DeviceReplace(SqlZtrkDeviceDetails, devicesToRemove, null);
			if (deviceAddReplace.ShowDialog() == true)
			{
				ProgressIsVisible = true;
				MainDataShow = false;

				var update = Task.Run(async () =>
				{
					try
					{
						List<BaseModelInfo> oldDevices = devicesToRemove.Where(a => a.AddRemoveDevice)?.ToList();
						SqlRestApi sqlRestApi = new SqlRestApi();
						var jsonConnection = await sqlRestApi.HttpPost(SqlRestSearchType.subscriptionDeactivate, this.UceDevice,
							oldDevices.Select(a => a.SerialNumber).ToList());

						var ActivateDevices = oldDevices.Any(a =>
							a.SubscriptionActive.Equals("active", StringComparison.InvariantCultureIgnoreCase)
							&& !string.IsNullOrEmpty(a.SubscriptionId));

						Dispatcher.Invoke(new Action(() =>
						{
							foreach (var panel in oldDevices)
							{
								var found = this.UceDevices.First(a => a.ModelName.ToUpper().Equals(panel.ModelName));
								this.UceDevices.Remove(found);
								LocalDeviceInfo.RemoveDevice(panel);
							}
						}));

						Thread.Sleep(2000);
						await SqlSearchAllAssignedDevices();
					}
					catch (Exception x)
					{
						Console.WriteLine(x.Message);
					}
				});

				await update.ContinueWith(t =>
				{
					LocalDeviceInfo.SetFlexCareInfo(this.GV.FlexCareDiscoveredInfo);
					InitializeWorkingData();
				}, TaskScheduler.FromCurrentSynchronizationContext());
			}

			return true;
		}

		private void CreateTaskSchedule()
		{
			try
			{
				// Registers the logon task that starts this program again with "/silent" as an
				// elevated run for the group set below.
				using (TaskService ts = new TaskService())
				{
					TaskDefinition td = ts.NewTask();

					td.RegistrationInfo.Description = "FlexCareLogon";
					td.RegistrationInfo.URI = "FlexCare\\FlexCareLogon";

					// Run the task 30 seconds after user logon
					td.Triggers.Add(new LogonTrigger { Delay = TimeSpan.FromSeconds(30), Enabled = true });

					td.Principal.GroupId = "S-1-5-32-544"; // local administrators group
					td.Principal.RunLevel = TaskRunLevel.Highest;

					// A new run is skipped while one is still running. The task starts only with a
					// network connection, runs at below-normal priority, and is limited to 72
					// hours.
					td.Settings.MultipleInstances = TaskInstancesPolicy.IgnoreNew;
					td.Settings.DisallowStartIfOnBatteries = false;
					td.Settings.StopIfGoingOnBatteries = false;
					td.Settings.AllowHardTerminate = true;
					td.Settings.RunOnlyIfNetworkAvailable = true;
					td.Settings.IdleSettings.StopOnIdleEnd = true;
					td.Settings.AllowDemandStart = true;
					td.Settings.Enabled = true;
					td.Settings.DisallowStartOnRemoteAppSession = false;
					td.Settings.UseUnifiedSchedulingEngine = true;
					td.Settings.WakeToRun = false;
					td.Settings.ExecutionTimeLimit = TimeSpan.FromHours(72);
					td.Settings.Priority = ProcessPriorityClass.BelowNormal;

					// The executable path is built from the current working directory, not from
					// the program's location.
					var filePath = Path.Combine(Directory.GetCurrentDirectory(), Path.GetFileName(AppDomain.CurrentDomain.FriendlyName));

					td.Actions.Add(new ExecAction(filePath, "/silent", null));

					if (ts.RootFolder.SubFolders.Any(t => t.Name == "FlexCare") == false)
						ts.RootFolder.CreateFolder("FlexCare");

					// Any existing task with this name is deleted first, so repeated agreement
					// does not fail on a duplicate.
					if (ts.RootFolder.AllTasks.Any(t => t.Name == "FlexCareLogon"))
						ts.RootFolder.DeleteTask("FlexCareLogon", false);

					// Register the task in the root folder
					ts.RootFolder.RegisterTaskDefinition(@"FlexCare\FlexCareLogon", td);
				}
			}
			catch (Exception x)
			{
				Console.WriteLine(@"Task Schedule Creation Error: " + x.Message);
				this.GV.ErrorLog.Add(x, @"Task Schedule Creation Error");
			}
		}

		private void btnHelpMenu_Click(object sender, RoutedEventArgs e)
		{
			this.SetRefreshMenu(false);
		}

		private void HelpTopics_Click(object sender, RoutedEventArgs e)
		{
			this.popHelpMenu.StaysOpen = false;

			// Both embedded help files are written to a temp subfolder on every click, overwriting
			// earlier copies, and then the help file is opened.
			var tempPath = Path.GetTempPath() + "FlexCareTool-Help\\";
			if (!Directory.Exists(tempPath))
			{
				Directory.CreateDirectory(tempPath);
			}

			var file = FlexCare.Properties.Resources.FlexCareHelp;
			string saveFileR = $@"{tempPath}Help.chm";
			File.WriteAllBytes(saveFileR, file);

			var legalFile = FlexCare.Properties.Resources.Legal;
			string legalFileR = $@"{tempPath}Legal.chm";
			File.WriteAllBytes(legalFileR, legalFile);

			System.Windows.Forms.Help.ShowHelp(null, saveFileR);
		}

		private void HelpReleaseNotes_Click(object sender, RoutedEventArgs e)
		{
			this.popHelpMenu.StaysOpen = false;

			// For example, version 2.1.5 and application "FlexCare" give
			// "{AuRootUrl}/FlexCare/FlexCare_2_1_5.html", opened in the default handler.
			string relUrl = $"{AuRootUrl}/{ApplicationName}/" +
							$"{ApplicationName}_" +
							$"{AssemblyVersion.Major}_" +
							$"{AssemblyVersion.Minor}_" +
							$"{AssemblyVersion.Build}.html";

			Process.Start(new ProcessStartInfo(relUrl) { UseShellExecute = true });
		}

		[STAThread]
		private async void HelpCheckForUpdate_Click(object sender, RoutedEventArgs e)
		{
			this.popHelpMenu.StaysOpen = false;

			// No result handler is attached here, so unlike the check after the license page, this
			// dialog's No or Abort does not start gathering.
			this.AuDialog = new AutoUpdateDialog();

			await Task.Run(() =>
			{
				this.AuDialog.CheckForUpdateManual(AssemblyVersion, AppDomain.CurrentDomain, AuRootUrl);
			});

		}

		private void HelpAbout_Click(object sender, RoutedEventArgs e)
		{
			this.popHelpMenu.StaysOpen = false;
			Message.Show(this, $"Crestron Flex Care Activation Tool\r\nVersion: {BuildVersion}", "About Crestron Flex Care Activation Tool", MessageBoxButton.OK, MessageBoxImage.Information);
		}

		private void btnBarExit_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		private void btnBarError_Click(object sender, RoutedEventArgs e)
		{
			this.SetRefreshMenu(false);
			var item = sender as Viewbox;
			// Shows the in-memory error log modally; the same log is the one written to disk on
			// close.
			ErrorViewer errors = new ErrorViewer(this.GV.ErrorLog);
			errors.ShowDialog();
		}

		private void btnMessagePopOk_Click(object sender, RoutedEventArgs e)
		{
			this.PopUpHeader = string.Empty;
			this.PopUpMessage = string.Empty;
			this.PopUpIsOpen = false;
		}
	}
}
