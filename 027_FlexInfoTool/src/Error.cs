/*
 * Records one captured exception for display. The constructors stamp the local time and keep the
 * exception, its runtime type name, a note and an IP address. Every property setter raises
 * PropertyChanged, so bound views refresh when a value is replaced.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace FlexInfoTool
{
    public class Error : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills PropertyName with the calling property's name, so each setter can
        /// call this with no argument.
        /// </summary>
        protected virtual void RaisePropertyChanged([CallerMemberName] string PropertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(PropertyName));
        }


        private DateTime _TimeStamp;
        private Exception _Exception;
        private string _ExceptionType;
        private string _Note;

        public DateTime Timestamp
        {
            get { return _TimeStamp; }
            set { _TimeStamp = value; RaisePropertyChanged(); }
        }

        public string IpAddress
        {
            get { return _IpAddress; }
            set { _IpAddress = value; RaisePropertyChanged(); }
        }

        public Exception Exception
        {
            get { return _Exception; }
            set { _Exception = value; RaisePropertyChanged(); }
        }

        public string ExceptionType
        {
            get { return _ExceptionType; }
            set { _ExceptionType = value; RaisePropertyChanged(); }
        }

        public string Note
        {
            get { return _Note; }
            set { _Note = value; RaisePropertyChanged(); }
        }

        /// <summary>
        /// The shorter overloads chain into the three-argument constructor with empty strings, so
        /// Note and IpAddress start as empty rather than null.
        /// </summary>
        public Error(Exception Exception) : this(Exception, string.Empty, string.Empty){}

        public Error(Exception Exception, string Note) : this(Exception, Note, string.Empty) { }

        private string _IpAddress = string.Empty;
        public Error(Exception Exception, string Note, string IpAddress)
        {
            Timestamp = DateTime.Now;
            this.Exception = Exception;
            // A null exception gives an empty ExceptionType instead of a NullReferenceException;
            // otherwise it is the full type name, e.g. System.IO.IOException.
            ExceptionType = Exception?.GetType().ToString() ?? string.Empty;
            this.Note = Note;
            this.IpAddress = IpAddress;
        }
    }
}
