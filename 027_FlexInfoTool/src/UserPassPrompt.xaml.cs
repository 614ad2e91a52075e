/*
 * Prompt window that shows the address, serial number and model of an InfoTask's device, and holds
 * a username, password and verification string. Each setter raises PropertyChanged. Text and
 * password boxes select their whole content when focus arrives by Tab.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace FlexInfoTool
{
    /// <summary>
    /// Interaction logic for UserPassPrompt.xaml
    /// </summary>
    public partial class UserPassPrompt : Window
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the caller's name when none is passed; the setters here pass
        /// nameof explicitly.
        /// </summary>
        protected virtual void RaisePropertyChanged([CallerMemberName] string PropertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(PropertyName));

        InfoTask infoTask;

        private string _Username;
        public string Username
        {
            get { return _Username; }
            set { _Username = value; RaisePropertyChanged(nameof(Username)); }
        }

        private string _Password;
        public string Password
        {
            get { return _Password; }
            set { _Password = value; RaisePropertyChanged(nameof(Password)); }
        }

        private string _VerifyPassword;
        public string VerifyPassword
        {
            get { return _VerifyPassword; }
            set { _VerifyPassword = value; RaisePropertyChanged(nameof(VerifyPassword)); }
        }

        public UserPassPrompt(InfoTask InfoTask)
        {
            InitializeComponent();
            this.infoTask = InfoTask;

            // One-way bindings read these properties from infoTask.Device, so the labels follow
            // the device but never write back to it.
            BindingOperations.SetBinding(lblDeviceAddress, Label.ContentProperty, BindingHelper.CreateOneWayBinding(infoTask.Device, nameof(infoTask.Device.IpAddress)));
            BindingOperations.SetBinding(lblDeviceSerialNum, Label.ContentProperty, BindingHelper.CreateOneWayBinding(infoTask.Device, nameof(infoTask.Device.SerialNumber)));
            BindingOperations.SetBinding(lblDeviceModelName, Label.ContentProperty, BindingHelper.CreateOneWayBinding(infoTask.Device, nameof(infoTask.Device.ModelName)));
        }
        /// <summary>
        /// Selecting all only while Tab is down leaves the caret where a mouse click put it.
        /// </summary>
        private void UserPass_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // TextBox and PasswordBox have no shared base type exposing SelectAll, so each is cast
            // and handled separately.
            if (sender is System.Windows.Controls.TextBox)
            {
                var control = sender as System.Windows.Controls.TextBox;
                if (e.KeyboardDevice.IsKeyDown(Key.Tab))
                {
                    control.SelectAll();
                }
            }
            else if (sender is System.Windows.Controls.PasswordBox)
            {
                var control = sender as System.Windows.Controls.PasswordBox;
                if (e.KeyboardDevice.IsKeyDown(Key.Tab))
                {
                    control.SelectAll();
                }
            }
        }

        private void pbxPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            var pbx = sender as System.Windows.Controls.PasswordBox;
            // The as-cast gives null when DataContext is not an InfoTask, and the result replaces
            // the task set in the constructor.
            infoTask = pbx.DataContext as InfoTask;
        }

        private void pbxVerifyPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
        }
    }
}
