/*
 * Window that, once loaded, gathers device details and then version details on background tasks
 * while showing a label and progress bar. Window_Loaded binds the window to a UceDeviceInfo object
 * and starts the first task, which passes Progress to GV and then reads the device info. Only if
 * that task runs to completion does GetVersionInfo start the second task, whose continuation
 * writes the version string to the text box and hides the progress controls. If either task faults
 * or is cancelled, nothing further runs and the indicators stay visible.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Threading.Tasks;

namespace FlexInfoTool
{     
    /// <summary>
    /// Interaction logic for InfoPopUp.xaml
    /// </summary>
    public partial class InfoPopUp : Window, INotifyPropertyChanged
    {
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void RaisePropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string PropertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(PropertyName));
            }
        }

        #endregion //INotifyPropertyChanged Members

        #region Properties

        private GlobalVars GV = GlobalVars.Instance;
        private UceDeviceInfo UceDeviceInfo = new UceDeviceInfo();

        private ProgressInfo _Progress = new ProgressInfo();
        public ProgressInfo Progress
        {
            get { return _Progress; }
            set
            {
                _Progress = value;
                RaisePropertyChanged("Progress");
            }
        }

        #endregion // Properties

        #region Constructor

        public InfoPopUp()
        {
            InitializeComponent();

            // The bar binds to Progress directly rather than inheriting the window's DataContext,
            // which Window_Loaded later sets to UceDeviceInfo.
            pgsGatherMessage.DataContext = Progress;
        }

        #endregion //Constructor

        #region Methods

        private void GetVersionInfo()
        {
            var VersionInfo = new VersionInfo();

            Task.Run(() =>
            {
                //Create the JsonStub containing the version info then build the string for display in the UI
                JsonStub TempJsonStub = VersionInfo.GetVersionInfo();

                VersionInfo.BuildJsonString(TempJsonStub);
            }).ContinueWith(v =>
            {
                if (v.Status == TaskStatus.RanToCompletion)
                {
                    // Runs on a pool thread, so this one-second pause delays the display without
                    // blocking the UI.
                    Thread.Sleep(1000);
                    //When the GetVersionInfo Task is complete set the Text property of the text box
                    this.Dispatcher.Invoke(() => {
                        txtVersionInfo.Text = VersionInfo.VersionInfoString;

                        lblGatherMessage.Visibility = Visibility.Hidden;

                        pgsGatherMessage.IsIndeterminate = false;
                        pgsGatherMessage.Visibility = Visibility.Hidden;
                    });
                }
            });
        }

        #endregion //Methods

        #region Event Handlers

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Progress.Value = 0;

            this.DataContext = UceDeviceInfo;

            // Loaded already runs on the UI thread, so this Invoke executes at once, showing the
            // controls with a determinate bar at zero.
            this.Dispatcher.Invoke(() => {
                lblGatherMessage.Visibility = Visibility.Visible;
                pgsGatherMessage.Visibility = Visibility.Visible;

                pgsGatherMessage.IsIndeterminate = false;
                pgsGatherMessage.Value = 0;
            });

            Task.Run(() =>
            {
                GV.GetUceDeviceInfo(Progress);
                UceDeviceInfo.GetDeviceInfo();
            }).ContinueWith(uce =>
            {
                if (uce.Status == TaskStatus.RanToCompletion)
                {
                    GetVersionInfo();
                }
            });
            
            Title = "Version Information";
        }

        #endregion //Event Handlers
    }
}
