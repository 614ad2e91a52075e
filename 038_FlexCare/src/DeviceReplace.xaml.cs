/*
 * Confirmation dialog for a replacement. It shows the current devices in one grid and, when there
 * are any, the new devices in a second grid, alongside shipment details. NewDevicesPresent tells
 * bindings whether the new list has entries. The buttons close the dialog with DialogResult true
 * or false.
 */
using FlexCare.Helpers;
using System.Collections.Generic;
using System.ComponentModel;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace FlexCare
{
    /// <summary>
    /// Interaction logic for DeviceReplace.xaml
    /// </summary>
    public partial class DeviceReplace : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void RaisePropertyChanged([System.Runtime.CompilerServices.CallerMemberName]string PropertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(PropertyName));
            }
        }

        private SqlHelper.ZTrackShip _sqDeviceDetails;
        public SqlHelper.ZTrackShip SqlDeviceDetails
        {
            get { return _sqDeviceDetails; }
            set { _sqDeviceDetails = value; RaisePropertyChanged("SqlDeviceDetails"); }
        }

        private List<BaseModelInfo> _OldDevice;
        public List<BaseModelInfo> OldDevice
        {
            get { return _OldDevice; }
            set { _OldDevice = value; RaisePropertyChanged("OldDevice"); }
        }

        private List<BaseModelInfo> _NewDevice;
        public List<BaseModelInfo> NewDevice
        {
            get { return _NewDevice; }
            set { _NewDevice = value; RaisePropertyChanged("NewDevice"); }
        }

        /// <summary>
        /// Starts true, but the constructor always overwrites it from the new list.
        /// </summary>
        private bool _NewDevicesPresent = true;
        public bool NewDevicesPresent
        {
            get { return _NewDevicesPresent; }
            set { _NewDevicesPresent = value; RaisePropertyChanged("NewDevicesPresent"); }
        }

        public DeviceReplace(SqlHelper.ZTrackShip sqlDeviceDetails, List<BaseModelInfo> OldDevice, List<BaseModelInfo> NewDevice)
        {
            InitializeComponent();
            this.OldDevice = OldDevice;
            this.NewDevice = NewDevice;
            this.SqlDeviceDetails = sqlDeviceDetails;
            CurrentDeviceGrid.ItemsSource = this.OldDevice;
            // The ?. operator turns a null list into a null count, and null > 0 is false. So both
            // null and empty take the else branch: Count 2 gives true, while null or 0 gives
            // false.
            if (this.NewDevice?.Count > 0)
            {
                NewDevicesPresent = true;
                // The second grid gets a source only here. With no new devices it is left without
                // one.
                NewDeviceGrid.ItemsSource = this.NewDevice;
            }
            else
            {
                NewDevicesPresent = false;
            }            
        }

        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
