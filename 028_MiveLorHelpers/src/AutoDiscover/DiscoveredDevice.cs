/*
 * Turns a discovered network device's reported strings into typed properties and raises
 * PropertyChanged for each change so bound views refresh. Setting Description runs
 * DescriptionRegex and fills ModelName, Firmware (and so FirmwareVersion), BuildDate, TSID and
 * SerialNumber. Setting DeviceId pulls a MAC address out of the text when it has one. A serial
 * number either comes straight from the description or is decoded from the hex TSID by
 * GetSerialFromTSID. Equality and hashing are keyed on the MAC address when there is one, and
 * otherwise on the other discovery fields, so repeated sightings of one device can be matched and
 * merged with UpdateDiscoveryInfo.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace MiveLor.Helpers.AutoDiscover
{
    /// <summary>
    /// Holds what discovery learned about one device. Each public setter stores its value and then
    /// raises PropertyChanged; the Description and DeviceId setters also set other properties
    /// through their own setters.
    /// </summary>
    public class DiscoveredDevice : INotifyPropertyChanged
    {
        #region Serial Number Decode
        #region PlantCode Enum
        /// <summary>
        /// Every value from 0 to 31 is defined, so any number the five plant-code bits of a TSID
        /// can hold has a member; UNK is the fallback if parsing still fails.
        /// </summary>
        public enum PlantCode
        {
            UNK = -1,
            CRR = 0,
            CRX = 1,
            CRO = 2,
            JBG = 3,
            JBH = 4,
            NEJ = 5,
            NEK = 6,
            JBX = 7,
            NEX = 8,
            JBM = 9,
            NPM = 10,
            OMA = 11,
            RWA = 12,
            ATH = 13,
            U14 = 14,
            U15 = 15,
            U16 = 16,
            U17 = 17,
            U18 = 18,
            U19 = 19,
            U20 = 20,
            U21 = 21,
            U22 = 22,
            U23 = 23,
            U24 = 24,
            U25 = 25,
            U26 = 26,
            U27 = 27,
            U28 = 28,
            U29 = 29,
            U30 = 30,
            U31 = 31
        }
        #endregion

        /// <summary>
        /// Indexed by the TSID type code for old-style serials, which use codes 0–11 and 24–30; all
        /// of them fall inside the 31 entries. Entry 0 is a space, which the final Trim in
        /// GetSerialFromTSID removes.
        /// </summary>
        private static char[] SerialStart = " ABCDEFGHIJKLMNOPQRSTUVWXYZ*?!$".ToCharArray();

        /// <summary>
        /// Takes modelname from the leading run of word characters and hyphens and skips the rest
        /// of the text up to '['. Firmware follows, with an optional leading 'v', and an optional
        /// builddate in parentheses may come after it. Last comes one of three forms: '#' plus 8
        /// hex digits (tsid), a bare serial, or '%' plus text up to ']' (USN). For example, "XY-2
        /// Unit [v2.1.0, #08000001]" gives modelname XY-2, firmware 2.1.0 and tsid 08000001.
        /// </summary>
        private static Regex DescriptionRegex = new Regex(@"(?<modelname>[-\w]*)(?>[ \w-]*)\[(?>v?)(?<firmware>[^\s,]+)[\s]*(\((?<builddate>.*)\))?(?>[,]?)(?>[\x20]*)((?>[#])(?<tsid>[0-9A-Fa-f]{8})|(?<serial>(\d{4}[A-Za-z]{3}\d{5})|([X]{0,1}\d{6,8}))|(?>[%])(?<USN>[^\]]*))?\]");
        /// <summary>
        /// Captures the 12 hex digits after "E-", e.g. "E-0011aabbccdd" yields 0011aabbccdd.
        /// </summary>
        private static Regex MacAddressRegex = new Regex(@"E-([0-9a-fA-F]{12})");

        private ComparableIPAddress _IpAddress;
        private string _Hostname;
        protected string _ModelName;
        private string _Firmware;
        private Version _FirmwareVersion;
        private string _BuildDate;
        private string _TSID;
        private string _SerialNumber;
        private string _DeviceId;
        private PhysicalAddress _MacAddress;
        private string _BaseMacAddress;
        private string _Description;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName supplies the calling property's name, so setters call this with no
        /// argument.
        /// </summary>
        protected virtual void RaisePropertyChanged([CallerMemberName] string PropertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(PropertyName));
        }

        #region Serial Decoder Helper
        /// <summary>
        /// Reads the 8-digit hex TSID as a uint, and its top five bits pick the decoding scheme.
        /// For example, "08000001" gives TypeCode 1 and DeviceBits 1, which yields SerialStart[1]
        /// followed by "1", i.e. "A1". A string that is not hex throws from uint.Parse.
        /// </summary>
        public static string GetSerialFromTSID(string TSID)
        {
            string Result = string.Empty;
            uint TempUint = uint.Parse(TSID, System.Globalization.NumberStyles.HexNumber);
            // Shifting a 32-bit value right by 27 leaves five bits, so TypeCode is always 0–31,
            // and the branches below cover that whole range.
            uint TypeCode = TempUint >> 27;

            if (TypeCode < 12)
            {
                // old style serial numbers
                uint DeviceBits = TempUint & 0x7FFFFFF;
                // Only in this low range does a zero device number become "Unknown".
                if (DeviceBits == 0)
                    Result = "Unknown";
                else
                    Result = string.Format("{0}{1}", SerialStart[TypeCode], DeviceBits);
            }
            else if (TypeCode >= 16 && TypeCode <= 23)
            {
                // where TypeCode = 16 to 23
                // new style serial numbers
                // weeks of year
                uint WOYBits = (TempUint & 0x3FF00000) >> 20;
                // WOYBits counts weeks from this fixed start date: a value of 1 keeps the start
                // date, and each further step adds 7 days.
                DateTime startDate = new DateTime(2016, 1, 7);
                startDate = startDate.AddDays((WOYBits - 1) * 7);
                int ISOWoY = GetIso8601WeekOfYear(startDate);
                // plant code
                uint PlantCodeBits = (TempUint & 0x0F8000) >> 15;
                PlantCode PlantCd;
                // TryParse is given the number as a string, so a bit value of 1 becomes
                // PlantCode.CRX.
                if (!Enum.TryParse<PlantCode>(PlantCodeBits.ToString(), out PlantCd))
                {
                    PlantCd = PlantCode.UNK;
                }
                // counter
                uint Item = TempUint & 0x7FFF;
                // Gives two-digit year, two-digit ISO week, plant name and a five-digit counter.
                // For example, a year ending in 16, week 1, plant bits 1 and counter 42 produce
                // "1601CRX00042".
                Result = string.Format("{0:D2}{1:D2}{2}{3:D5}", startDate.Year % 100, ISOWoY, PlantCd, Item);
            }
            else if (TypeCode > 23 && TypeCode <= 30)
            {
                // where TypeCode = 24 to 30
                // old style serial numbers
                uint DeviceBits = TempUint & 0x7FFFFFF;
                // No zero check in this range, so DeviceBits of 0 prints the letter followed by
                // "0".
                Result = string.Format("{0}{1}", SerialStart[TypeCode], DeviceBits);
            }
            else if (TypeCode >= 12 && TypeCode <= 15)
            {
                // where TypeCode = 12 to 15
                // new style starter shells.  Not used in the field
                Result = "Unknown";
            }
            else if (TypeCode == 31)
            {
                // where TypeCode = 31
                // serial number has not been assigned yet - showing the below as Unknown
                Result = "Unknown";
            }

            // Result is set in every branch, so it is never empty here. Trim strips the space that
            // SerialStart[0] adds, so TypeCode 0 with device 5 returns "5".
            return Result.Trim();
        }

        /// <summary>
        /// Moves Monday to Wednesday forward 3 days to the Thursday of the same week, because the
        /// ISO week is the one holding its Thursday. GetWeekOfYear with FirstFourDayWeek then
        /// agrees with ISO at year ends. For example, a Monday on 31 December becomes the next
        /// year's Thursday and reports week 1 rather than 53.
        /// </summary>
        public static int GetIso8601WeekOfYear(DateTime time)
        {
            // Seriously cheat.  If its Monday, Tuesday or Wednesday, then it's 
            // really the same week as the previous Thursday, since Thursday is in 
            // the middle.
            var cal = CultureInfo.InvariantCulture.Calendar;
            DayOfWeek day = cal.GetDayOfWeek(time);
            if (day >= DayOfWeek.Monday && day <= DayOfWeek.Wednesday)
            {
                time = time.AddDays(3);
            }

            // return the week of our adjusted day
            return cal.GetWeekOfYear(time, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);
        }
        #endregion
        #endregion

        public ComparableIPAddress IpAddress
        {
            get { return _IpAddress; }
            set
            {
                _IpAddress = value;
                RaisePropertyChanged();
            }
        }

        public string Hostname
        {
            get { return _Hostname; }
            set
            {
                _Hostname = value;
                RaisePropertyChanged();
            }
        }

        // to allow override
        public virtual string ModelName
        {
            get { return _ModelName; }
            set
            {
                _ModelName = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Only a real change reassigns FirmwareVersion and raises events. FirmwareVersion's event
        /// fires before Firmware's own.
        /// </summary>
        public string Firmware
        {
            get { return _Firmware; }
            set
            {
                if (_Firmware != value)
                {
                    _Firmware = value;

                    // "2.1.0" parses, but text such as "2.1.0-beta" does not and leaves
                    // FirmwareVersion null.
                    if (Version.TryParse(value, out Version V))
                    {
                        FirmwareVersion = V;
                    }
                    else
                    {
                        FirmwareVersion = null;
                    }
                    RaisePropertyChanged();
                }
            }
        }

        public Version FirmwareVersion
        {
            get { return _FirmwareVersion; }
            private set
            {
                _FirmwareVersion = value;
                RaisePropertyChanged();
            }
        }

        public string BuildDate
        {
            get { return _BuildDate; }
            set
            {
                _BuildDate = value;
                RaisePropertyChanged();
            }
        }

        public string TSID
        {
            get { return _TSID; }
            set
            {
                _TSID = value;
                RaisePropertyChanged();
            }
        }

        public string SerialNumber
        {
            get { return _SerialNumber; }
            set
            {
                _SerialNumber = value;
                RaisePropertyChanged();
            }
        }

        public string DeviceId
        {
            get { return _DeviceId; }
            set
            {
                _DeviceId = value;
                // A null DeviceId throws from Regex.Match. When there is no "E-" match, MacAddress
                // keeps whatever value it already had.
                var Matches = MacAddressRegex.Match(value);
                if (Matches.Success)
                {
                    // The digits are upper-cased before PhysicalAddress.Parse is called.
                    MacAddress = PhysicalAddress.Parse(Matches.Groups[1].Value.ToUpper());
                }
                RaisePropertyChanged();
            }
        }

        public PhysicalAddress MacAddress
        {
            get { return _MacAddress; }
            set
            {
                _MacAddress = value;
                RaisePropertyChanged();
            }
        }

        public string BaseMacAddress
        {
            get { return _BaseMacAddress; }
            set
            {
                _BaseMacAddress = value;
                RaisePropertyChanged();
            }
        }

        public string Description
        {
            get { return _Description; }
            set
            {
                _Description = value;
                // A null value throws from Regex.Match. If the text does not match, the parsed
                // fields keep their earlier values and only Description changes.
                var Matches = DescriptionRegex.Match(value);
                if (Matches.Success)
                {
                    ModelName = Matches.Groups["modelname"].Value;
                    Firmware = Matches.Groups["firmware"].Value;
                    BuildDate = Matches.Groups["builddate"].Value;
                    // An unmatched group has an empty Value rather than being null, so TSID
                    // becomes "" when no '#' form is present.
                    TSID = Matches.Groups["tsid"]?.Value;
                    SerialNumber = "Unknown";
                    // SerialNumber falls back through three steps: "Unknown", then the TSID
                    // decode, then a literal serial, then USN. Since only one of the three
                    // alternatives can match, at most one override applies.
                    if (!string.IsNullOrWhiteSpace(TSID))
                    {
                        SerialNumber = GetSerialFromTSID(TSID);
                    }

                    if (!string.IsNullOrWhiteSpace(Matches.Groups["serial"]?.Value))
                    {
                        SerialNumber = Matches.Groups["serial"]?.Value ?? SerialNumber;
                    }

                    if (!string.IsNullOrWhiteSpace(Matches.Groups["USN"]?.Value))
                    {
                        SerialNumber = Matches.Groups["USN"]?.Value ?? SerialNumber;
                    }
                }
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Only the endpoint's address is kept; the port is dropped. Description goes before
        /// DeviceId, so a MAC in DeviceId is set after the fields parsed from the description.
        /// </summary>
        public DiscoveredDevice(IPEndPoint IpAddress, string Hostname, string Description, string DeviceId)
        {
            this.IpAddress = new ComparableIPAddress(IpAddress.Address);
            this.Hostname = Hostname;
            this.Description = Description;
            this.DeviceId = DeviceId;
        }

        public DiscoveredDevice(IPAddress IpAddress, string Hostname, string Description, string DeviceId)
        {
            this.IpAddress = new ComparableIPAddress(IpAddress);
            this.Hostname = Hostname;
            this.Description = Description;
            this.DeviceId = DeviceId;
        }

        /// <summary>
        /// Copies D's discovery fields only when both MAC addresses are known and equal; if this
        /// device has no MAC, nothing changes. Reassigning Description and DeviceId parses them
        /// again.
        /// </summary>
        public void UpdateDiscoveryInfo(DiscoveredDevice D)
        {
            if ((MacAddress?.Equals(D.MacAddress)) ?? false)
            {
                IpAddress = D.IpAddress;
                Hostname = D.Hostname;
                Description = D.Description;
                DeviceId = D.DeviceId;
            }
        }

        /// <summary>
        /// Each label is right-aligned to 15 characters, and each line ends with
        /// Environment.NewLine, so the block lines up in a fixed-width view.
        /// </summary>
        public string GetDeviceSummary()
        {
            string Result = string.Empty;
            string LineFinish = Environment.NewLine;

            Result += string.Format("{0,15} : {1}{2}", "ModelName", ModelName, LineFinish);
            Result += string.Format("{0,15} : {1}{2}", "Hostname", Hostname, LineFinish);
            Result += string.Format("{0,15} : {1}{2}", "IpAddress", IpAddress, LineFinish);
            Result += string.Format("{0,15} : {1}{2}", "Firmware", Firmware, LineFinish);
            Result += string.Format("{0,15} : {1}{2}", "BuildDate", BuildDate, LineFinish);
            Result += string.Format("{0,15} : {1}{2}", "TSID", TSID, LineFinish);
            Result += string.Format("{0,15} : {1}{2}", "SerialNumber", SerialNumber, LineFinish);
            Result += string.Format("{0,15} : {1}{2}", "MacAddress", MacAddress, LineFinish);
            return Result;
        }

        /// <summary>
        /// If either device has a MAC, only the MACs are compared, so one with a MAC never equals
        /// one without. Without MACs, IP, hostname, model and firmware must match exactly, and
        /// serial and TSID must match ignoring case.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj != null)
            {
                if (obj is DiscoveredDevice DeviceObj)
                {
                    if (MacAddress != null || DeviceObj.MacAddress != null)
                    {
                        return (MacAddress?.Equals(DeviceObj.MacAddress)) ?? false;
                    }
                    else
                    {
                        // A null IpAddress on this object makes the result false even when the
                        // other IpAddress is null too.
                        if (!(IpAddress?.Equals(DeviceObj.IpAddress) ?? false)
                        || !string.Equals(Hostname, DeviceObj.Hostname)
                        || !string.Equals(ModelName, DeviceObj.ModelName)
                        || !string.Equals(Firmware, DeviceObj.Firmware))
                        {
                            return false;
                        }

                        if (!string.Equals(SerialNumber, DeviceObj.SerialNumber, StringComparison.InvariantCultureIgnoreCase))
                        {
                            return false;
                        }

                        if (!string.Equals(TSID, DeviceObj.TSID, StringComparison.InvariantCultureIgnoreCase))
                        {
                            return false;
                        }

                        return true;
                    }
                }
            }
            return false;
        }

        public static bool operator ==(DiscoveredDevice A, DiscoveredDevice B)
        {
            // The object casts stop these operators from calling themselves, and two nulls count
            // as equal.
            return (object)A != null ? A.Equals(B) : (object)B == null;
        }

        public static bool operator !=(DiscoveredDevice A, DiscoveredDevice B)
        {
            return !(A == B);
        }

        /// <summary>
        /// Matches Equals: devices equal by MAC share its hash, and devices without MACs must share
        /// a hostname to be equal, so they share its hash.
        /// </summary>
        public override int GetHashCode()
        {
            return MacAddress?.GetHashCode() ?? Hostname?.GetHashCode() ?? 0;
        }
    }

    /// <summary>
    /// Carries one discovered device to event handlers.
    /// </summary>
    public class DiscoveredDeviceEventArgs : EventArgs
    {
        public DiscoveredDevice Device;
        public DiscoveredDeviceEventArgs(DiscoveredDevice Device)
        {
            this.Device = Device;
        }
    }
}
