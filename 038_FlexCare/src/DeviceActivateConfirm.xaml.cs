/*
 * Shows a confirmation dialog that lists the devices to activate together with shipment details.
 * It reports the choice through DialogResult: true for Apply, false for Cancel. The caller
 * supplies both values in the constructor, and they can only be set inside this class.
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
    /// Interaction logic for DeviceActivateConfirm.xaml
    /// </summary>
    public partial class DeviceActivateConfirm : Window
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The setters pass property names explicitly, so the caller-member default is never used.
        /// </summary>
        protected virtual void RaisePropertyChanged([System.Runtime.CompilerServices.CallerMemberName]string PropertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(PropertyName));
            }
        }

        private SqlHelper.ZTrackShip _sqlDeviceDetails;
        public SqlHelper.ZTrackShip SqlDeviceDetails
        {
            get { return _sqlDeviceDetails; }
            private set { _sqlDeviceDetails = value; RaisePropertyChanged("SqlDeviceDetails"); }
        }

        private List<BaseModelInfo> _currentDevice;
        public List<BaseModelInfo> CurrentDevice
        {
            get { return _currentDevice; }
            private set { _currentDevice = value; RaisePropertyChanged("CurrentDevice"); }
        }

        public DeviceActivateConfirm(SqlHelper.ZTrackShip sqlDeviceDetails, List<BaseModelInfo> currentDevice)
        {
            InitializeComponent();
            this.CurrentDevice = currentDevice;
            this.SqlDeviceDetails = sqlDeviceDetails;
            // The grid shares the caller's list instance. Items added to a List later do not
            // refresh the grid, because List raises no change notifications.
            CurrentDeviceGrid.ItemsSource = this.CurrentDevice;
        }

        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window opened with ShowDialog makes ShowDialog return this
            // value. It throws if the window was opened with Show.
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
