using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Media;

namespace FlexInfoTool {
     public class UploaderFile : INotifyPropertyChanged {
        public event PropertyChangedEventHandler PropertyChanged =
            (a, b) => { };

        private bool _Enabled = true;

        public bool Enabled {
            get { return _Enabled; }
            set {
                _Enabled = value;
                PropertyChanged.Invoke(this,
                    new PropertyChangedEventArgs("Enabled"));
            }
        }

        public ImageSource Type {
            get;
            set;
        }

        public String Name {
            get;
            set;
        }

        public String Filename {
            get;
            set;
        }

        public String Extension {
            get;
            set;
        }

        public bool ManuallyAdded {
            get;
            set;
        }

        public bool Exists {
            get { return IsFile || IsDirectory; }
        }

        public bool IsFile {
            get { return File.Exists(Filename); }
        }

        public bool IsDirectory {
            get { return Directory.Exists(Filename); }
        }

        public long Size {
            get {
                if (IsFile) {
                    return new FileInfo(Filename).Length;
                }

                if (IsDirectory) {
                    return new DirectoryInfo(Filename).GetFiles("*.*",
                            SearchOption.AllDirectories)
                        .Sum(file => file.Length);
                }

                return 0L;
            }
        }
        
        public string FormattedSize {
            get {
                double FormattedFileSize;
                if (Size >= Math.Pow(2, 30)) {
                    FormattedFileSize = Size / (Math.Pow(2, 30));
                    return $"{FormattedFileSize.ToString("0.00")} GiB";
                } else if (Size >= Math.Pow(2, 20)) {
                    FormattedFileSize = Size / (Math.Pow(2, 20));
                    return $"{FormattedFileSize.ToString("0.00")} MiB";
                } else if (Size >= Math.Pow(2, 10)) {
                    FormattedFileSize = Size / (Math.Pow(2, 10));
                    return $"{FormattedFileSize.ToString("0.00")} KiB";
                }
                else {
                    FormattedFileSize = Size;
                    return $"{FormattedFileSize.ToString("0.00")} bytes";
                }
            }
        }

        public UploaderFile(string Filename) : this(Filename, true, false) {
        }

        public UploaderFile(string Filename, bool Enabled,
            bool ManuallyAdded) {
            this.Filename = Filename;
            if (IsFile) {
                this.Name = new FileInfo(Filename).Name;
            }

            if (IsDirectory) {
                this.Extension = new FileInfo(Filename).Extension;
            }

            this.Enabled = Enabled;
            this.ManuallyAdded = ManuallyAdded;
            if (Exists) {
                Type = IconHelper.GetIcon(Filename, true);
                Type.Freeze();
            }
        }
    }
}
