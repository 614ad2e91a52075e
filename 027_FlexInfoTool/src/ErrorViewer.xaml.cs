/*
 * Window that pages through the errors of an error log one at a time and can save the whole log as
 * JSON. Each constructor makes the window its own DataContext. It picks up a log from a task, from
 * a logger, or from a single Error wrapped in a fresh logger, and shows the first entry. The Next
 * and Previous handlers move a 1-based position and reload CurrentError from the list, raising
 * PropertyChanged so the bound XAML refreshes.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json;
using Microsoft.Win32;
using System.IO;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace FlexInfoTool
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

        private InfoTask _Task;
        private ErrorLogger _ErrorLog;
        private Error _CurrentError;
        /// <summary>
        /// 1-based position shown to the user; every list access in this window uses this value
        /// minus one as the index.
        /// </summary>
        private int _CurrentErrorNumber = 1;
        private int _ErrorCount;

        public InfoTask Task
        {
            get { return _Task; }
            private set { _Task = value; RaisePropertyChanged(); }
        }

        public ErrorLogger ErrorLog
        {
            get { return _ErrorLog; }
            private set { _ErrorLog = value; RaisePropertyChanged(); }
        }

        public Error CurrentError
        {
            get { return _CurrentError; }
            private set { _CurrentError = value; RaisePropertyChanged(); }
        }
        
        public int CurrentErrorNumber
        {
            get { return _CurrentErrorNumber; }
            private set { _CurrentErrorNumber = value; RaisePropertyChanged(); }
        }

        /// <summary>
        /// Taken from the list count at construction; nothing in this window refreshes it if the
        /// log grows later.
        /// </summary>
        public int ErrorCount
        {
            get { return _ErrorCount; }
            set { _ErrorCount = value; RaisePropertyChanged(); }
        }

        public ErrorViewer(InfoTask T)
        {
            InitializeComponent();
            this.DataContext = this;
            Task = T;
            ErrorLog = T.ErrorLog;
            ErrorCount = ErrorLog.ErrorList.Count;
            // Shows the first error only when there is at least one. With none, the window closes
            // once it has loaded.
            if (ErrorLog.NumberOfErrors >= CurrentErrorNumber)
            {
                CurrentError = ErrorLog.ErrorList[CurrentErrorNumber-1];
            }
            else
            {
                Loaded += (s, a) => Close();
            }
        }

        public ErrorViewer(ErrorLogger E)
        {
            InitializeComponent();
            this.DataContext = this;
            Task = null;
            ErrorLog = E;
            ErrorCount = ErrorLog.ErrorList.Count;
            if (ErrorLog.NumberOfErrors >= CurrentErrorNumber)
            {
                CurrentError = ErrorLog.ErrorList[CurrentErrorNumber - 1];
            }
            else
            {
                Loaded += (s, a) => Close();
            }
        }

        /// <summary>
        /// Wraps a single Error by adding its exception and note to a new ErrorLogger, so
        /// navigation and export work the same way as for a full log; Task is not assigned and
        /// stays null.
        /// </summary>
        public ErrorViewer(Error E)
        {
            InitializeComponent();
            this.DataContext = this;
            ErrorLog = new ErrorLogger();
            ErrorLog.Add(E.Exception, E.Note);
            ErrorCount = ErrorLog.ErrorList.Count;
            if (ErrorLog.NumberOfErrors >= CurrentErrorNumber)
            {
                CurrentError = ErrorLog.ErrorList[CurrentErrorNumber - 1];
            }
            else
            {
                Close();
            }
        }
        private void ErrorLogExport_OnClick(object sender, RoutedEventArgs e)
        {
            var fileDialog = new SaveFileDialog
            {
                Filter = "Text Files (*.txt)|*.txt",
                Title = "Save Error Log As"
            };

            if (fileDialog.ShowDialog() == true)
            {
                // The whole ErrorLog object is serialized as indented JSON, even though the dialog
                // offers a .txt extension; WriteAllText replaces any existing file with that name.
                var jsonText = JsonConvert.SerializeObject(ErrorLog, Formatting.Indented);
                File.WriteAllText(fileDialog.FileName, jsonText);
            }
        }

        private void NextError_OnClick(object sender, RoutedEventArgs e)
        {
            // Stops at the last entry: with 3 errors and CurrentErrorNumber 3 the click does
            // nothing, while from 2 it moves to 3 and loads ErrorList[2].
            if (CurrentErrorNumber < ErrorLog.ErrorList.Count)
            {
                CurrentErrorNumber++;
                CurrentError = ErrorLog.ErrorList[CurrentErrorNumber - 1];
            }
        }

        private void PrevError_OnClick(object sender, RoutedEventArgs e)
        {
            // Stops at the first entry, so the index never drops below 0.
            if (CurrentErrorNumber > 1)
            {
                CurrentErrorNumber--;
                CurrentError = ErrorLog.ErrorList[CurrentErrorNumber - 1];
            }
        }
    }
}
