/*
 * Collects errors for display: ErrorLogger keeps an observable list of Error entries plus a count
 * and a has-errors flag, and it raises property change notifications so bound views update. Add
 * builds an Error from an exception and a note, and optionally an IP address, then appends it. Add
 * and Clear both recompute the count and the flag from the list afterwards. Each Error records the
 * local time it was created and the exception's full type name, and it notifies on every property
 * set.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace FlexCare.ErrorHandling
{
    public class ErrorLogger : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void RaisePropertyChanged([CallerMemberName] string PropertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(PropertyName));
        }

        /// <summary>
        /// Mirrors ErrorList.Count, but only Add and Clear refresh it, so items put into ErrorList
        /// directly are not counted until one of those runs.
        /// </summary>
        public int NumberOfErrors
        {
            get => _NumberOfErrors;

            private set
            {
                _NumberOfErrors = value;
                RaisePropertyChanged();
            }
        }
        private int _NumberOfErrors;

        public bool HasErrors
        {
            get => _HasErrors;

            private set
            {
                _HasErrors = value;
                RaisePropertyChanged();
            }
        }
        private bool _HasErrors;

        public ObservableCollection<Error> ErrorList
        {
            get => _ErrorList;

            private set
            {
                _ErrorList = value;
                RaisePropertyChanged();
            }
        }
        private ObservableCollection<Error> _ErrorList = new ObservableCollection<Error>();

        public ErrorLogger()
        {
        }

        public void Add(Exception Exception, string Note)
        {
            ErrorList.Add(new Error(Exception, Note));
            // The count and flag are read back from the list after each change: two Adds give
            // NumberOfErrors 2 and HasErrors true, and Clear then gives 0 and false.
            NumberOfErrors = ErrorList.Count;
            HasErrors = NumberOfErrors > 0;
        }

        public void Add(Exception Exception, string Note, string IpAddress)
        {
            ErrorList.Add(new Error(Exception, Note, IpAddress));
            NumberOfErrors = ErrorList.Count;
            HasErrors = NumberOfErrors > 0;
        }

        public void Clear()
        {
            ErrorList.Clear();
            NumberOfErrors = ErrorList.Count;
            HasErrors = NumberOfErrors > 0;
        }
    }

    public class Error : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void RaisePropertyChanged([CallerMemberName] string PropertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(PropertyName));
        }

        public DateTime Timestamp
        {
            get => _TimeStamp;

            set
            {
                _TimeStamp = value;
                RaisePropertyChanged();
            }
        }
        private DateTime _TimeStamp;

        public string IpAddress
        {
            get => _IpAddress;

            set
            {
                _IpAddress = value;
                RaisePropertyChanged();
            }
        }
        private string _IpAddress = string.Empty;

        public Exception Exception
        {
            get => _Exception;

            set
            {
                _Exception = value;
                RaisePropertyChanged();
            }
        }
        private Exception _Exception;

        public string ExceptionType
        {
            get => _ExceptionType;

            set
            {
                _ExceptionType = value;
                RaisePropertyChanged();
            }
        }
        private string _ExceptionType;

        public string Note
        {
            get => _Note;
            set
            {
                _Note = value;
                RaisePropertyChanged();
            }
        }
        private string _Note;

        /// <summary>
        /// The shorter constructors chain to the three-argument one and fill the missing note and
        /// IP address with empty strings.
        /// </summary>
        public Error(Exception Exception) : this (Exception, string.Empty, string.Empty)
        {
        }

        public Error(Exception Exception, string Note) : this(Exception, Note, string.Empty)
        {
            
        }

        public Error(Exception Exception, string Note, string IpAddress)
        {
            // This is the local time when the entry is built, not when the exception was thrown.
            Timestamp = DateTime.Now;

            this.Exception = Exception;
            // This stores the full type name, e.g. System.IO.IOException; a null exception gives
            // an empty string instead of throwing.
            ExceptionType = Exception?.GetType().ToString() ?? string.Empty;
            this.Note = Note;
            // This overwrites the field's empty-string default, so a null passed here is stored as
            // null.
            this.IpAddress = IpAddress;
        }
    }
}
