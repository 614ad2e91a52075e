/*
 * Holds a device's identity and status strings, namely URL, Cid, name, model, manufacturer, type,
 * MAC address, serial number, build date, firmware and PUF versions, last error and last status,
 * plus the MAC as raw bytes. Every string is backed by a field initialized to string.Empty, so
 * reads return an empty string rather than null until a value is assigned. All properties and Get
 * methods are virtual, and each Get method returns its property. An override of a property
 * therefore also changes what the matching Get method returns.
 */
namespace Net.IOTHUB.Hydrogen
{
    public class HydrogenDetails
    {

        private string _Cid = string.Empty;
        private string _Name = string.Empty;
        private string _Model = string.Empty;
        private string _Manufacturer = string.Empty;
        private string _Type = string.Empty;
        private string _MacAddress = string.Empty;
        private string _SerialNumber = string.Empty;
        private string _BuildDate = string.Empty;
        private string _FirmwareVersion = string.Empty;
        private string _LastError = string.Empty;
        private string _LastStatus = string.Empty;
        private string _url = string.Empty;
        private string _path = string.Empty;
        private string _PUFVersion = string.Empty;
        /// <summary>
        /// Unlike the string fields, this has no initializer, so MacBytes is null until set.
        /// </summary>
        private byte[] _MacBytes;


        public virtual string URL { get { return _url; } set { _url = value; } }
        public virtual string Cid { get { return _Cid; } set { _Cid = value; } }
        public virtual string Name { get { return _Name; } set { _Name = value; } }
        public virtual string Model { get { return _Model; } set { _Model = value; } }
        public virtual string Manufacturer { get { return _Manufacturer; } set { _Manufacturer = value; } }
        public virtual string Type { get { return _Type; } set { _Type = value; } }
        public virtual string MacAddress { get { return _MacAddress; } set { _MacAddress = value; } }
        public virtual string SerialNumber { get { return _SerialNumber; } set { _SerialNumber = value; } }
        public virtual string BuildDate { get { return _BuildDate; } set { _BuildDate = value; } }
        public virtual string FirmwareVersion { get { return _FirmwareVersion; } set { _FirmwareVersion = value; } }
        /// <summary>
        /// PUFVersion, LastError and LastStatus have no Get method in this class and are read only
        /// through their properties.
        /// </summary>
        public virtual string PUFVersion { get { return _PUFVersion; } set { _PUFVersion = value; } }
        public virtual byte[] MacBytes { get { return _MacBytes; } set { _MacBytes = value; } }
        public virtual string LastError { get { return _LastError; } set { _LastError = value; } }
        public virtual string LastStatus { get { return _LastStatus; } set { _LastStatus = value; } }

        /// <summary>
        /// Reads the URL property, not the _url field, so a subclass that overrides URL changes
        /// this result too.
        /// </summary>
        public virtual string HydrogenURLString()
        {
            return URL;
        }


        public virtual string GetCID()
        {
            return Cid;
        }

        public virtual string GetName()
        {
            return Name;
        }

        public virtual string GetModel()
        {
            return Model;
        }

        public virtual string GetManufacturer()
        {
            return Manufacturer;
        }

        public virtual string GetSerialNumber()
        {

            return SerialNumber;

        }

        public virtual string GetBuildDate()
        {
            return BuildDate;
        }


        public virtual string GetFirmwareVersion()
        {
            return FirmwareVersion;

        }

        /// <summary>
        /// Returns the Type property, a free-form string, not the runtime type of the object.
        /// </summary>
        public virtual string GetDeviceType()
        {

            return Type;

        }

        public virtual string GetMacAddress()
        {

            return MacAddress;

        }
    }
}
