/*
 * Holds plain data for upgrade packages. XMLUpdateItem carries the text of one pack entry read by
 * XMLReader, each value kept as the string found. UpgradeableItem pairs a named target and version
 * with a device address and port.
 */
using System;

namespace UtsWebUpgrader.Utils
{
    /// <summary>
    /// Each property reads and writes the public field behind it, so setting either one changes
    /// both. A value missing from the XML stays null. No value is parsed or checked, so Size,
    /// Timestamp, Restart and Silent stay raw text.
    /// </summary>
    class XMLUpdateItem
    {
        public string _idd;
        public string _idname;
        public string _fileName;
        public string _filehash;
        public string _source;
        public string _description;
        public string _version;
        public string _size;
        public string _timestamp;
        public string _restart;
        public string _silent;
        /// <summary>
        /// Along with IDD and IDName, filled from an attribute of the pack element; the other
        /// values come from children of its properties element.
        /// </summary>
        public string _target;


        public string IDD
        {
            get
            {
                return _idd;
            }
            set
            {
                _idd = value;
            }
        }

        public string IDName
        {
            get
            {
                return _idname;
            }
            set
            {
                _idname = value;
            }
        }

        public string FileName
        {
            get
            {
                return _fileName;
            }
            set
            {
                _fileName = value;
            }
        }

        public string FileHash
        {
            get
            {
                return _filehash;
            }
            set
            {
                _filehash = value;
            }
        }

        public string Source
        {
            get
            {
                return _source;
            }
            set
            {
                _source = value;
            }
        }

        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                _description = value;
            }
        }


        public string Version
        {
            get
            {
                return _version;
            }
            set
            {
                _version = value;
            }
        }

        public string Size
        {
            get
            {
                return _size;
            }
            set
            {
                _size = value;
            }
        }

        public string Timestamp
        {
            get
            {
                return _timestamp;
            }
            set
            {
                _timestamp = value;
            }
        }

        public string Restart
        {
            get
            {
                return _restart;
            }
            set
            {
                _restart = value;
            }
        }

        public string Silent
        {
            get
            {
                return _silent;
            }
            set
            {
                _silent = value;
            }
        }


        public string Target
        {
            get
            {
                return _target;
            }
            set
            {
                _target = value;
            }
        }
    }

    /// <summary>
    /// Plain holder with public mutable fields. The constructor copies its five arguments, in
    /// order, into name, target, version, ipaddress and port without checks, so null strings and
    /// any port value are accepted.
    /// </summary>
    class UpgradeableItem
    {
        public String name;
        public String target;
        public String version;
        public String ipaddress;
        public int port;

        public UpgradeableItem(String n, String tt, String v, String ip, int pp)
        {
            name = n;
            target = tt;
            version = v;
            ipaddress = ip;
            port = pp;
        }

    }
}
