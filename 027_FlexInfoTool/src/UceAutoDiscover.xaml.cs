using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Reflection;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace FlexInfoTool
{
    /// <summary>
    /// Interaction logic for UceAutoDiscover.xaml
    /// </summary>
    public partial class UceAutoDiscover : Window
    {
        private ObservableCollection<MiveLor.Helpers.AutoDiscover.DiscoveredDevice> Devices;
        private ObservableCollection<InfoTask> UceDiscoveryList = new ObservableCollection<InfoTask>();
        private GlobalVars GV = GlobalVars.Instance;
        private SynchronizationContext uiContext = SynchronizationContext.Current;
        private String BuildVersion = String.Empty;
        private Version AssemblyVersion = Assembly.GetExecutingAssembly().GetName().Version;
        
        public UceAutoDiscover()
        {
            InitializeComponent();
            GV.ProcessDeviceDiscovery = false;
            Devices = GV.DiscoveredDevices;
            Devices.CollectionChanged += Devices_CollectionChanged;
            uiContext = SynchronizationContext.Current;
            MiveLor.Helpers.AutoDiscover.AutoDiscovery.OnDeviceDiscovered +=
                AutoDiscovery_OnDeviceDiscovered;
            
            Version VersionAssembly = Assembly.GetExecutingAssembly().GetName().Version;
            BuildVersion = $"{VersionAssembly.Major}.{VersionAssembly.Minor}.{VersionAssembly.Build}";
            
            MiveLor.Helpers.AutoDiscover.AutoDiscovery.Discover();
            TaskGrid_Uce.DataContext = UceDiscoveryList;
            TaskGrid_Uce.ItemsSource = UceDiscoveryList;
        }

        private void AutoDiscovery_OnDeviceDiscovered(object sender,
            MiveLor.Helpers.AutoDiscover.DiscoveredDeviceEventArgs e) {
            if (!String.IsNullOrWhiteSpace(e.Device.ModelName) &&
                !GV.ProcessDeviceDiscovery && GV.UceDiscoverFilter.Contains(e.Device.ModelName)) {
                    GV.AddDiscoveredDevice(e.Device);
                }
        }

        private void Devices_CollectionChanged(object sender,
            NotifyCollectionChangedEventArgs e) {
            if (e.NewItems?.Count > 0) {
                if (!GV.ProcessDeviceDiscovery) {
                    foreach (var i in e.NewItems.Cast<MiveLor.Helpers.AutoDiscover.DiscoveredDevice>().ToList()) {
                        InfoTask iTask = new InfoTask(i);
                        UceDiscoveryList.Add(iTask);
                    }
                }
            }
        }
    }
}
