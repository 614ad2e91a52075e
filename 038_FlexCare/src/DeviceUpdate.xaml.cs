/*
 * Dialog that keeps the old and new device lists passed by the caller as properties for the view.
 * It closes with DialogResult true on Apply or false on Cancel.
 */
using System.Collections.Generic;
using System.ComponentModel;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using FlexCare.Helpers;

namespace FlexCare
{
    /// <summary>
    /// Interaction logic for DeviceUpdate.xaml
    /// </summary>
    public partial class DeviceUpdate : Window
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void RaisePropertyChanged([System.Runtime.CompilerServices.CallerMemberName]string PropertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(PropertyName));
            }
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
        /// Unlike the other dialogs, this constructor sets no grid's ItemsSource. The lists are
        /// only stored in the properties, which raise change notices when set.
        /// </summary>
        public DeviceUpdate(List<BaseModelInfo> OldDevice, List<BaseModelInfo> NewDevice)
        {
            this.InitializeComponent();
            this.OldDevice = OldDevice;
            this.NewDevice = NewDevice;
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

        /// <summary>
        /// Nested private class whose single property is itself private.
        /// </summary>
        class DeviceUpdateModelInfo
        {
            private string ModelName { get; set; }
        }
    }
}
