/*
 * A modal dialog that shows a list of BaseModelInfo devices in a grid alongside a ZTrackShip
 * record, and reports through DialogResult whether the user chose to activate or to exit. The
 * caller supplies both objects, and the window keeps those same references rather than copies.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.ComponentModel;
using FlexCare.SqlHelper;
using FlexCare.Helpers;

namespace FlexCare {
    /// <summary>
    /// Interaction logic for UpdateDevices.xaml
    /// </summary>
    public partial class UpdateDevices : Window, INotifyPropertyChanged {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void RaisePropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string PropertyName = null) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(PropertyName));
        }
        private ZTrackShip _sqlZtrkDeviceDetails;
        public ZTrackShip SqlZtrkDeviceDetails {
            get { return _sqlZtrkDeviceDetails; }
            set {
                _sqlZtrkDeviceDetails = value;
                RaisePropertyChanged("SqlZtrkDeviceDetails");
            }
        }


        private List<BaseModelInfo> _UceDevices;
        public List<BaseModelInfo> UceDevices {
            get { return _UceDevices; }
            set {
                _UceDevices = value;
                RaisePropertyChanged("UceDevices");
            }
        }

        public UpdateDevices(ZTrackShip sqlZtrkDeviceDetails, List<BaseModelInfo> uceDeviceList) {
            InitializeComponent();

            SqlZtrkDeviceDetails = sqlZtrkDeviceDetails;
            UceDevices = uceDeviceList;

            // The grid is bound to the caller's own list, so changes the grid makes to its items
            // remain visible to the caller after the dialog closes.
            AssignedDevicesGrid.ItemsSource = UceDevices;
        }



        private void btnActivateSelected_Click(object sender, RoutedEventArgs e) {
            // Setting DialogResult is valid only when the window was opened with ShowDialog, which
            // then returns true here and false from btnExit_Click.
            DialogResult = true;
            Close();
        }

        private void btnExit_Click(object sender, RoutedEventArgs e) {
            DialogResult = false;
            Close();
        }


    }
}
