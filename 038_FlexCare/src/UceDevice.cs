/*
 * A bindable record for a main device: model name, model number, serial number and subscription
 * id, each raising PropertyChanged with its own name when set. It also keeps the executing
 * assembly's version in a static field and formats it as a four-part dotted string through a
 * private static property.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace FlexCare {
    public class UceDevice : INotifyPropertyChanged {
        #region Properties
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void RaisePropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string PropertyName = null) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(PropertyName));
        }


        private String _ModelName;
        public String ModelName {
            get { return _ModelName; }
            set {
                _ModelName = value;
                RaisePropertyChanged("ModelName");
            }
        }


        private String _ModelNumber;
        public String ModelNumber {
            get { return _ModelNumber; }
            set {
                _ModelNumber = value;
                RaisePropertyChanged("ModelNumber");
            }
        }


        private String _SerialNumber;
        public String SerialNumber {
            get { return _SerialNumber; }
            set {
                _SerialNumber = value;
                RaisePropertyChanged("SerialNumber");
            }
        }


        private String _SubscriptionId;
        public String SubscriptionId {
            get { return _SubscriptionId; }
            set {
                _SubscriptionId = value;
                RaisePropertyChanged("SubscriptionId");
            }
        }

        private static String BuildVersion {
            get { return $"{V.Major}.{V.Minor}.{V.Build}.{V.Revision}"; }
        }


        #endregion
        public UceDevice() { }

        /// <summary>
        /// Read once per type from the assembly's metadata, so every instance shares the same
        /// value.
        /// </summary>
        private static Version V = Assembly.GetExecutingAssembly().GetName().Version;

    }
}
