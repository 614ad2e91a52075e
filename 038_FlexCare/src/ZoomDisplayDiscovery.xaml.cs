/*
 * A modal dialog listing discovered displays in a grid, where a check box on each row toggles that
 * item's Enable flag. Checking keeps at most two displays enabled: when a third is checked, the
 * one checked most recently before it is turned off. Items are matched by SerialNumber, and the
 * Enable flags are left set on the caller's own objects.
 */
using System.Collections.ObjectModel;
using System.Windows;


using System.ComponentModel;
using System.Linq;
using FlexCare.Helpers;
using System.Windows.Controls;

namespace FlexCare {
    /// <summary>
    /// Interaction logic for ZoomDisplayDiscovery.xaml
    /// </summary>
    public partial class ZoomDisplayDiscovery : Window {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void RaisePropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string PropertyName = null) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(PropertyName));
        }



        private ObservableCollection<BaseModelInfo> _displayList;
        public ObservableCollection<BaseModelInfo> DisplayList {
            get { return _displayList; }
            private set {
                _displayList = value;
                RaisePropertyChanged("DisplayList");
            }
        }

        /// <summary>
        /// Remembers the display checked most recently; it starts as an empty BaseModelInfo so the
        /// field is not null before the first check.
        /// </summary>
        BaseModelInfo LastChecked = new BaseModelInfo();

        public ZoomDisplayDiscovery(ObservableCollection<BaseModelInfo> discoveredList) {
            InitializeComponent();
            DisplayList = discoveredList;

            DisplayListGrid.ItemsSource = DisplayList;
        }

        private void DisplaySelected_OnClickEvent(object sender, RoutedEventArgs e) {
            CheckBox chkBox = sender as CheckBox;

            // The clicked row is taken to be the first selected grid item, and its match in
            // DisplayList is found by SerialNumber.
            BaseModelInfo Selected = DisplayListGrid.SelectedItems.OfType<BaseModelInfo>().FirstOrDefault();

            BaseModelInfo d = DisplayList.FirstOrDefault(a => a.SerialNumber == Selected.SerialNumber);
            if (chkBox.IsChecked == true) {
                d.Enable = true;

                // Worked case: A and B are checked with LastChecked set to B; checking C makes
                // three enabled, so B is turned off, C becomes LastChecked, and A and C remain
                // enabled.
                if (DisplayList.Count(a => a.Enable) > 2) {
                    //Check the count and un-check the previous
                    BaseModelInfo mdl = DisplayList.FirstOrDefault(a => a.SerialNumber == LastChecked.SerialNumber);
                    mdl.Enable = false;
                }
                LastChecked = d;
            } else {
                d.Enable = false;
            }
        }


        private void btnApply_Click(object sender, RoutedEventArgs e) {
            DialogResult = true;
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e) {
            DialogResult = false;
            Close();
        }
    }
}
