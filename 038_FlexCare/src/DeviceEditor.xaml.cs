/*
 * Lets the user change a device's serial number on a copy of the device, so the object passed in
 * is not edited. The constructor clones the device into NewDevice and records the starting serial
 * number in both OldSerialNo and NewSerialNo. The bound NewSerialNo is written into the copy only
 * when Update is pressed. DialogResult then tells the caller which button closed the window.
 */
using FlexCare.Helpers;
using System.ComponentModel;

using System.Windows;
using System.Windows.Controls;

namespace FlexCare
{
    /// <summary>
    /// Interaction logic for DeviceEditor.xaml
    /// </summary>
    public partial class DeviceEditor : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void RaisePropertyChanged([System.Runtime.CompilerServices.CallerMemberName]string PropertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(PropertyName));
            }
        }

        GlobalVars GV = GlobalVars.Instance;

        private BaseModelInfo _CurrentDevice;
        public BaseModelInfo CurrentDevice
        {
            get { return _CurrentDevice; }
            set { _CurrentDevice = value; RaisePropertyChanged("CurrentDevice"); }
        }

        private BaseModelInfo _NewDevice;
        public BaseModelInfo NewDevice
        {
            get { return _NewDevice; }
            set { _NewDevice = value; RaisePropertyChanged("NewDevice"); }
        }

        private string _NewSerialNo;
        public string NewSerialNo
        {
            get { return _NewSerialNo; }
            set { _NewSerialNo = value; RaisePropertyChanged("NewSerialNo"); }
        }

        /// <summary>
        /// Defaults to Cancel. The buttons here set DialogResult, not this property.
        /// </summary>
        private DeviceEditorResult _EditorResult = DeviceEditorResult.Cancel;
        public DeviceEditorResult EditorResult
        {
            get { return _EditorResult; }
            set { _EditorResult = value; RaisePropertyChanged("EditorResult"); }
        }

        private string _OldSerialNo;
        public string OldSerialNo
        {
            get { return _OldSerialNo; }
            set { _OldSerialNo = value; RaisePropertyChanged("OldSerialNo"); }
        }

        public DeviceEditor(BaseModelInfo UceDevice)
        {
            this.InitializeComponent();
            this.CurrentDevice = UceDevice;
            // Edits go to this clone, not to the device passed in, so the caller can compare or
            // discard them.
            this.NewDevice = (BaseModelInfo)UceDevice.Clone();
            this.NewSerialNo = this.NewDevice.SerialNumber;
            this.OldSerialNo = this.CurrentDevice.SerialNumber;
        }

        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            // The edited text reaches the clone only here. Cancel leaves NewDevice with its
            // original serial number, although NewSerialNo may still hold the typed text.
            this.NewDevice.SerialNumber = this.NewSerialNo;
            this.DialogResult = true;
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // False makes ShowDialog return false, which tells the caller to ignore NewDevice.
            this.DialogResult = false;
            this.Close();
        }
    }
}
