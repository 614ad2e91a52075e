/*
 * Shows a list of devices in a grid and asks the user to go on or back out. It returns true from
 * Apply and false from Cancel through DialogResult. The list passed to the constructor is the
 * grid's source.
 */
using FlexCare.Helpers;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace FlexCare
{
    /// <summary>
    /// Interaction logic for DisplayCntWarning.xaml
    /// </summary>
    public partial class DeviceFlexCareConflict : Window
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void RaisePropertyChanged([System.Runtime.CompilerServices.CallerMemberName]string PropertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(PropertyName));
            }
        }

        private List<BaseModelInfo> _displayList;
        public List<BaseModelInfo> DisplayList
        {
            get { return _displayList; }
            private set { _displayList = value; RaisePropertyChanged("DisplayList"); }
        }

        /// <summary>
        /// Starts as an empty collection so a binding never sees null. The constructor does not
        /// fill it.
        /// </summary>
        private ObservableCollection<BaseModelInfo> _UceDevices = new ObservableCollection<BaseModelInfo>();
        public ObservableCollection<BaseModelInfo> UceDevices
        {
            get { return _UceDevices; }
            set { _UceDevices = value; RaisePropertyChanged("UceDevices"); }
        }

        public DeviceFlexCareConflict(List<BaseModelInfo> Devices)
        {
            InitializeComponent();
            this.DisplayList = Devices;
            // The grid uses the same List instance. Later changes to the list are not shown,
            // because List raises no change notifications.
            DisplayListGrid.ItemsSource = this.DisplayList;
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
