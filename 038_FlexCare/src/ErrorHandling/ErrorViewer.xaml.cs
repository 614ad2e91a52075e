/*
 * Window that pages through an ErrorLogger one error at a time and can export the whole log as
 * indented JSON. It binds to itself and keeps a one-based position in CurrentErrorNumber. The
 * entry it shows is the list item at that position minus one, and the Next and Previous handlers
 * move the position only within the list's current bounds.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using Microsoft.Win32;

namespace FlexCare.ErrorHandling
{
    /// <summary>
    /// Interaction logic for ErrorViewer.xaml
    /// </summary>
    public partial class ErrorViewer : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void RaisePropertyChanged([CallerMemberName] string PropertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(PropertyName));
        }

        public ErrorLogger ErrorLog
        {
            get => _ErrorLog;

            private set
            {
                _ErrorLog = value;
                RaisePropertyChanged();
            }
        }
        private ErrorLogger _ErrorLog;

        public Error CurrentError
        {
            get => _CurrentError;

            private set
            {
                _CurrentError = value;
                RaisePropertyChanged();
            }
        }
        private Error _CurrentError;

        public int CurrentErrorNumber
        {
            get => _CurrentErrorNumber;

            private set
            {
                _CurrentErrorNumber = value;
                RaisePropertyChanged();
            }
        }
        /// <summary>
        /// Starts at 1, so a log with at least one error opens on its first entry.
        /// </summary>
        private int _CurrentErrorNumber = 1;

        public ErrorViewer(ErrorLogger E)
        {
            this.InitializeComponent();
            this.DataContext = this;

            // The logger is held by reference, so errors added to it later become reachable
            // through Next.
            ErrorLog = E;

            if (ErrorLog.NumberOfErrors >= CurrentErrorNumber)
            {
                CurrentError = ErrorLog.ErrorList[CurrentErrorNumber - 1];
            }
            else
            {
                // Closing is deferred to Loaded so that, for an empty log, the caller can still
                // show the window, which then closes itself at once.
                this.Loaded += (s, a) => this.Close();
            }
        }

        public ErrorViewer(Error E)
        {
            this.InitializeComponent();
            this.DataContext = this;

            ErrorLog = new ErrorLogger();
            // The error is rebuilt from its exception and note, so the shown entry gets a new
            // timestamp and an empty IP address; with exactly one entry, the first branch below is
            // always taken.
            ErrorLog.Add(E.Exception, E.Note);

            if (ErrorLog.NumberOfErrors >= CurrentErrorNumber)
            {
                CurrentError = ErrorLog.ErrorList[CurrentErrorNumber - 1];
            }
            else
            {
                this.Close();
            }
        }

        private void ErrorLogExport_OnClick(object sender, RoutedEventArgs e)
        {
            var SaveFileDialog = new SaveFileDialog()
            {
                Filter = "Text Files (*.txt)|*.txt",
                Title = "Save Error Log As"
            };

            if (SaveFileDialog.ShowDialog() == true)
            {
                var FilePath = SaveFileDialog.FileName;
                // WriteAllText replaces any existing file at the chosen path.
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(ErrorLog, Formatting.Indented));
            }
        }

        private void NextError_OnClick(object sender, RoutedEventArgs e)
        {
            // The bound uses the live count: with 3 errors, Next at position 3 does nothing.
            if (CurrentErrorNumber < ErrorLog.ErrorList.Count)
            {
                CurrentErrorNumber++;
                CurrentError = ErrorLog.ErrorList[CurrentErrorNumber - 1];
            }
        }

        private void PrevError_OnClick(object sender, RoutedEventArgs e)
        {
            if (CurrentErrorNumber > 1)
            {
                CurrentErrorNumber--;
                CurrentError = ErrorLog.ErrorList[CurrentErrorNumber - 1];
            }
        }
    }
}
