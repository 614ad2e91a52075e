/*
 * Holds the identity of a child device (model name, model number, serial number and version) as
 * bindable properties that raise PropertyChanged on every set. Instances are built either from
 * four explicit strings or from an HdConv or UcPr object, and for those two types the model number
 * and serial number are set empty. GetUceChildInfo uses its argument only to pick which cached
 * command result in GlobalVars.UceInfoCommands to read.
 */
using System;
using System.ComponentModel;
using System.Linq;
using FlexCare.Helpers;
using FlexCare.VersionInfo;

namespace FlexCare {
    public class UceChildDevice : INotifyPropertyChanged {
        #region Properties
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged; the setters below pass their names explicitly, so the
        /// CallerMemberName default is not relied on.
        /// </summary>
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


        private String _Version;
        public String Version {
            get { return _Version; }
            set {
                _Version = value;
                RaisePropertyChanged("Version");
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


        private GlobalVars GV = GlobalVars.Instance;


        #endregion

        #region constructors
        public UceChildDevice() { }
        /// <summary>
        /// Assigns through the properties rather than the fields, so each value raises
        /// PropertyChanged.
        /// </summary>
        public UceChildDevice(String ModelName, String ModelNumber, String SerialNumber, String Version) {
            this.ModelName = ModelName;
            this.ModelNumber = ModelNumber;
            this.SerialNumber = SerialNumber;
            this.Version = Version;
        }

        /// <summary>
        /// Constructor from object type HdConv or UCPr the child devices if available
        /// </summary>
        /// <param name="o"></param>
        public UceChildDevice(object o) {
            // The as casts choose the branch by runtime type; an object that is neither HdConv nor
            // UcPr leaves all four properties null.
            if (o as HdConv != null) {
                HdConv h = o as HdConv;
                ModelName = h.Model;
                ModelNumber = String.Empty;
                SerialNumber = String.Empty;
                // The version joins the two parts with a dot, e.g. FPGA 2 and FW 15 give "2.15".
                Version = h.FPGA + "." + h.FW;
            } else if (o as UcPr != null) {
                UcPr u = o as UcPr;
                ModelName = u.Model;
                ModelNumber = String.Empty;
                SerialNumber = String.Empty;
                Version = u.Version;
            }
        }

        #endregion

        /// <summary>
        /// Unlike the object constructor, the argument's own values are ignored: its type only
        /// selects the command named "HdConvVer" or "UcPrInfo" in GV.UceInfoCommands, whose Result
        /// is cast and copied into a new instance, and any other type returns null.
        /// </summary>
        public UceChildDevice GetUceChildInfo(object o) {
            if (o as HdConv != null) {
                HdConv cmdResult = (HdConv)GV.UceInfoCommands.FirstOrDefault(c => c.Name == "HdConvVer").Result;
                return new UceChildDevice(cmdResult.Model, String.Empty, String.Empty, cmdResult.FPGA + "." + cmdResult.FW);
            } else if (o as UcPr != null) {
                UcPr cmdResult = (UcPr)GV.UceInfoCommands.FirstOrDefault(c => c.Name == "UcPrInfo").Result;
                return new UceChildDevice(cmdResult.Model, String.Empty, String.Empty, cmdResult.Version);
            } else {
                return null;
            }
        }
    }
}
