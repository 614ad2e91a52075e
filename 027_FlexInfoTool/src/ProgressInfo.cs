/*
 * Holds the state of a progress display as bindable properties, so any view bound to an instance
 * updates when code changes it. Each setter stores the new value and then raises PropertyChanged
 * with that property's name, even when the value is unchanged. Max starts at 1.0 and LabelText at
 * an empty string, while Value, Increment and the two flags start at their type defaults.
 */
using System.ComponentModel;

namespace FlexInfoTool
{
    public class ProgressInfo : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The caller-name attribute would fill PropertyName when it is omitted, but every setter
        /// here passes the name explicitly; with no subscribers the call does nothing.
        /// </summary>
        protected virtual void RaisePropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string PropertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(PropertyName));
            }
        }

        #endregion //INotifyPropertyChanged Members

        #region Properties

        private bool _IsVisible;
        public bool IsVisible
        {
            get { return _IsVisible; }
            set
            {
                _IsVisible = value;
                RaisePropertyChanged("IsVisible");
            }
        }

        private double _Value;
        public double Value
        {
            get { return _Value; }
            set 
            { 
                _Value = value;
                RaisePropertyChanged("Value");
            }
        }

        /// <summary>
        /// Starts at 1.0 rather than 0, so the range a bound bar sees is non-empty before any
        /// caller sets a maximum.
        /// </summary>
        private double _Max = 1.0;
        /// <summary>
        /// The maximum value for the progress bar.
        /// </summary>
        public double Max
        {
            get { return _Max; }
            set 
            { 
                _Max = value;
                RaisePropertyChanged("Max");
            }
        }

        private double _Increment;
        public double Increment
        {
            get { return _Increment; }
            set { 
                _Increment = value;
                RaisePropertyChanged("Increment");
            }
        }

        /// <summary>
        /// Starts empty rather than null, so a bound label shows nothing instead of receiving a
        /// null.
        /// </summary>
        private string _LabelText = string.Empty;
        public string LabelText
        {
            get { return _LabelText; }
            set { 
                _LabelText = value;
                RaisePropertyChanged("LabelText");
            }
        }

        private bool _IsIndeterminate;
        public bool IsIndeterminate
        {
            get { return _IsIndeterminate; }
            set { 
                _IsIndeterminate = value;
                RaisePropertyChanged("IsIndeterminate");
            }
        }
        #endregion
    }
}
