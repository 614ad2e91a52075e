/*
 * Gathers identity and status data for a device over HTTP and turns device replies into typed
 * objects and aligned text. The two GetDeviceInfo overloads fetch the product-info page, pull the
 * product, base product and MAC out with regexes, build a DiscoveredDevice and add it to the
 * shared GlobalVars instance. The parse methods take reply text as a parameter and return null for
 * an empty string. The hash helpers derive login values from a password, a rand value and a key,
 * all passed around as lower-case hex strings. The summary methods lay out selected fields as
 * label/value lines.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Net.Security;
using System.Text.RegularExpressions;
using MiveLor.Helpers.AutoDiscover;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace FlexInfoTool
{
    public class UC2DeviceInfo : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling member's name when no name is passed, though the
        /// setters here pass theirs explicitly.
        /// </summary>
        protected virtual void RaisePropertyChanged(
            [System.Runtime.CompilerServices.CallerMemberName] string PropertyName = null)
        {
            PropertyChanged?.Invoke(this,
            new PropertyChangedEventArgs(PropertyName));
        }

        /// <summary>
        /// Byte length of the key GetDK derives, which comes out as 64 hex characters.
        /// </summary>
        private const int HASH_SIZE = 32;
        /// <summary>
        /// Number of PBKDF2 rounds in GetDK. Changing it changes every derived key.
        /// </summary>
        private const int ITERATIONS = 10000;

        /// <summary>
        /// Shared singleton that receives each device built by GetDeviceInfo.
        /// </summary>
        GlobalVars GV = GlobalVars.Instance;

        DiscoveredDevice _Device;
        public DiscoveredDevice Device
        {
            get { return this._Device; }
            set
            {
                this._Device = value;
                this.RaisePropertyChanged("Device");
            }
        }

        /// <summary>
        /// IpAddress, MacAddress, Product and BaseProduct raise no PropertyChanged, so bindings to
        /// them do not refresh when they change. Device, FirmwareVer and HostName do raise it.
        /// </summary>
        string _IpAddress;
        public string IpAddress
        {
            get { return this._IpAddress; }
            set { this._IpAddress = value; }

        }

        string _macAddress;
        public string MacAddress
        {
            get { return this._macAddress; }
            set { this._macAddress = value; }

        }

        string _firmwareVer;
        public string FirmwareVer
        {
            get { return this._firmwareVer; }
            set 
            { 
                this._firmwareVer = value;
                this.RaisePropertyChanged("FirmwareVer");
            }

        }

        string _hostName;
        public string HostName
        {
            get { return this._hostName; }
            set 
            { 
                this._hostName = value;
                this.RaisePropertyChanged("HostName");
            }

        }

        string _product;
        public string Product
        {
            get { return this._product; }
            set { this._product = value; }

        }

        string _baseProduct;
        public string BaseProduct
        {
            get { return this._baseProduct; }
            set { this._baseProduct = value; }
        }

        // Get DNS device host entry
        public string GetDeviceHost(string IpAddress)
        {
            string DeviceName = string.Empty;
               
            try
            {
                //Perform reverse DNS lookup on found device.
                IPHostEntry GetDeviceHost = Dns.GetHostEntry(IPAddress.Parse(IpAddress));

                // Keeps the part of the reverse-DNS name before the first dot, so for a name like
                // a.b.c only "a" is kept. A name with no dot, or one starting with a dot (pos 0),
                // is returned whole.
                int pos = GetDeviceHost.HostName.IndexOf(".");
                if (pos > 0)
                {
                    DeviceName = GetDeviceHost.HostName.Substring(0, pos);
                }
                else
                {
                    DeviceName = GetDeviceHost.HostName;
                }

            }
            catch(Exception e)
            {
                Console.WriteLine(e.Message);
                // Any failure gives "Unknown", whether it is a failed lookup or an IpAddress
                // string that IPAddress.Parse rejects.
                DeviceName = "Unknown";
            }
            return DeviceName;
        }

        //Get HTTP output for Auto-Discover device
        public void GetDeviceInfo(JsonClientData DeviceData)
        {
            // The discovery values come first, and the HTTP reply may then overwrite the MAC.
            // HostName is not looked up in this overload, so it holds whatever an earlier call
            // left, possibly null.
            IpAddress = DeviceData.IP;
            MacAddress = DeviceData.MAC;
            FirmwareVer = DeviceData.Fw;

            // GetProductInfo returns an empty string when the request fails with a WebException,
            // and in that case no device is added.
            string HttpOutput = GetProductInfo(IpAddress);

            if(HttpOutput != string.Empty)
            {
                // Product takes word characters and spaces after "Product=", so it stops at the
                // first other character, e.g. "Product=Abc Def&X=1" gives "Abc Def". The base
                // product also allows hyphens, and the MAC allows word characters and colons.
                string ProductMatchPattern = @"(?:Product=)(?<product>[\w\x20]+)";
                string BaseProductMatchPattern = @"(?:BaseProduct=)(?<base>[\w\d-]+)";
                string MacMatchPattern = @"(?:MAC=)(?<mac>[\d\w:]+)";
                // This overload has no Year pattern, so BuildDate stays empty.
                string BuildDate = string.Empty;

                Match ProductPattern = Regex.Match(HttpOutput, ProductMatchPattern);
                if (ProductPattern.Success)
                {
                    Product = ProductPattern.Groups["product"].Value; 
                }

                Match BasePattern = Regex.Match(HttpOutput, BaseProductMatchPattern);
                if (BasePattern.Success)
                    BaseProduct = BasePattern.Groups["base"].Value;

                Match MacPattern = Regex.Match(HttpOutput, MacMatchPattern);
                if (MacPattern.Success)
                    MacAddress = MacPattern.Groups["mac"].Value;

                // The id is "E_" plus the MAC with its colons removed. A MAC is required here,
                // because a null MacAddress makes Replace throw out of this method.
                DiscoveredDevice FoundDevice = new DiscoveredDevice(IPAddress.Parse(IpAddress), HostName, Product, "E_" + MacAddress.Replace(":", ""));
                FoundDevice.ModelName = BaseProduct;
                FoundDevice.Firmware = !string.IsNullOrEmpty(FirmwareVer) ? FirmwareVer : "Unknown";
                FoundDevice.BuildDate = BuildDate;
                // PhysicalAddress.Parse gets the colon-free form, and a string it cannot parse
                // throws out of this method. BaseMacAddress, set next, keeps the colon form.
                FoundDevice.MacAddress = System.Net.NetworkInformation.PhysicalAddress.Parse(MacAddress.Replace(":", ""));
                FoundDevice.BaseMacAddress = MacAddress;
                FoundDevice.SerialNumber = "Unknown";
                FoundDevice.TSID = "N/A";
                GV.AddDiscoveredDevice(FoundDevice);
            }

        }

        //Get HTTP output for Auto-Discover device
        public void GetDeviceInfo(IPAddress IpAddress)
        {
            // Unlike the discovery overload, this one does its own reverse DNS lookup and reads a
            // build year, but it leaves Firmware as "Unknown" and does not set BaseMacAddress.
            this.IpAddress = IpAddress.ToString();
            string HttpOutput = GetProductInfo(IpAddress.ToString());

            if (HttpOutput != string.Empty)
            {
                //Perform reverse DNS lookup on found device.
                try
                {
                    // Only SocketException is caught here, while GetDeviceHost catches every
                    // exception.
                    IPHostEntry GetDeviceHost = Dns.GetHostEntry(IpAddress);

                    int pos = GetDeviceHost.HostName.IndexOf(".");
                    if (pos > 0)
                    {
                        HostName = GetDeviceHost.HostName.Substring(0, pos);
                    }
                    else
                    {
                        HostName = GetDeviceHost.HostName;
                    }
                }
                catch (System.Net.Sockets.SocketException e)
                {
                    Console.WriteLine(e.Message);
                    HostName = "Unknown";
                }

                //Match HTTP return info and convert to string below.
                string ProductMatchPattern = @"(?:Product=)(?<product>[\w\x20]+)";
                string BaseProductMatchPattern = @"(?:BaseProduct=)(?<base>[\w\d-]+)";
                string MacMatchPattern = @"(?:MAC=)(?<mac>[\d\w:]+)";
                // The digits after "Year=" fill BuildDate; with no match it stays empty.
                string BuildDateMatchPattern = @"(?:Year=)(?<year>[\d]+)";
                string BuildDate = string.Empty;

                Match ProductPattern = Regex.Match(HttpOutput, ProductMatchPattern);
                if (ProductPattern.Success)
                {
                    Product = ProductPattern.Groups["product"].Value;
                }

                Match BasePattern = Regex.Match(HttpOutput, BaseProductMatchPattern);
                if (BasePattern.Success)
                    BaseProduct = BasePattern.Groups["base"].Value;

                Match MacPattern = Regex.Match(HttpOutput, MacMatchPattern);
                if (MacPattern.Success)
                    MacAddress = MacPattern.Groups["mac"].Value;

                Match YearPattern = Regex.Match(HttpOutput, BuildDateMatchPattern);
                if (YearPattern.Success)
                    BuildDate = YearPattern.Groups["year"].Value;

                // When the reply has no MAC field, MacAddress still holds whatever an earlier call
                // on this object left.
                DiscoveredDevice FoundDevice = new DiscoveredDevice(IpAddress, HostName, Product, "E_" + MacAddress.Replace(":",""));
                FoundDevice.ModelName = BaseProduct;
                FoundDevice.Firmware = "Unknown";
                FoundDevice.BuildDate = BuildDate;
                FoundDevice.MacAddress = System.Net.NetworkInformation.PhysicalAddress.Parse(MacAddress.Replace(":", ""));
                FoundDevice.SerialNumber = "Unknown";
                FoundDevice.TSID = "N/A";
                GV.AddDiscoveredDevice(FoundDevice);
            }
        }

        //Input out from HTTP request from get product info
        private string GetProductInfo(string IpAddress)
        {
            try
            {
                //Create web request
                var HttpWebRequest = WebRequest.Create(string.Format("http://{0}/manager?action=productinfo", IpAddress)) as HttpWebRequest;

                //Replace SSL Certificate with 'TRUE' for validation
                HttpWebRequest.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback((sender, cert, chain, sslPolicyErrors) => { return true; });
                HttpWebRequest.Method = "GET";
                // The 5000 ms timeout covers getting the response. A timeout surfaces as a
                // WebException, which the catch below turns into an empty string.
                HttpWebRequest.Timeout = 5000;

                // Send request out
                var HTTPWebResponse = HttpWebRequest.GetResponse() as HttpWebResponse;

                //Store returned HTTP content
                var Stream = HTTPWebResponse.GetResponseStream();
                var StreamRead = new StreamReader(Stream);
                string HttpOutput = StreamRead.ReadToEnd();
                // Closing the response also releases the stream the reader used.
                HTTPWebResponse.Close();
                return HttpOutput;
            }
            catch (WebException e)
            {
                // Only WebException is handled. Other exceptions, such as a malformed address that
                // produces a bad URL, reach the caller.
                Console.WriteLine(e.Message);
                return string.Empty;
            }
        }

        //Get Realm & Rand from HTTP output
        public LoginRealmRand GetRealmRand(string HttpOutput)
        {
            // Stays null for empty text or when either field is missing, so callers must check for
            // null rather than only looking at Error.
            LoginRealmRand LoginRR = null;
            try
            {
                //HTTP return info and convert to string below.
                if (HttpOutput != string.Empty)
                {
                    // Realm accepts letters, digits, underscores and hyphens, while rand accepts
                    // no hyphen. Each takes its first occurrence in the text.
                    string RealmMatchPattern = @"(?:realm=)(?<realm>[-\d\w]+)";
                    Match RealmPattern = Regex.Match(HttpOutput, RealmMatchPattern);

                    string RandMatchPattern = @"(?:rand=)(?<rand>[\d\w]+)";
                    Match RandPattern = Regex.Match(HttpOutput, RandMatchPattern);

                    if(RealmPattern.Success && RandPattern.Success)
                    {
                        LoginRR = new LoginRealmRand();
                        LoginRR.Realm = RealmPattern.Groups["realm"].Value;
                        LoginRR.Rand = RandPattern.Groups["rand"].Value;
                    }
                }

                return LoginRR;
            }
            catch (WebException e)
            {
                Console.WriteLine(e.Message);
                return new LoginRealmRand() { Error = e.Message };
            }
        }

        //Extract Authorization reply
        public LoginAuthResponse LoginAuthorization(string HttpOutput)
        {
            LoginAuthResponse Response = null;
            try
            {
                //HTTP return info and convert to string below.
                if (HttpOutput != string.Empty)
                {
                    // The parentheses are stripped so a reply wrapped as (JSON) parses as plain
                    // JSON. This also removes any parentheses inside string values.
                    HttpOutput = HttpOutput.Replace("(", "").Replace(")", "");
                   Response = new LoginAuthResponse();

                    Response = JsonConvert.DeserializeObject<LoginAuthResponse>(HttpOutput);
                }
                return Response;
            }
            catch
            {
                // On a parse failure the empty object made above is returned instead of null, with
                // res and msg both null.
                return Response;
            }
        }

        //Extract log download reply
        public DownloadResponse GetLogFilename(string HttpOutput)
        {
            DownloadResponse Response = null;
            try
            {
                //HTTP return info and convert to string below.
                if (HttpOutput != string.Empty)
                {
                    Response = new DownloadResponse();
                    Response.data = new DownloadData();

                    // If this throws, Response still holds the pre-built object with an empty data
                    // part.
                    Response = JsonConvert.DeserializeObject<DownloadResponse>(HttpOutput);
                }
                return Response;
            }
            catch(Exception Ex)
            {
                Console.WriteLine(Ex.Message);
                // So a failed parse looks like result 0 with a null msg and a null filename, not
                // like null.
                return Response;
            }
        }

        //Get Device Status
        public DeviceStatus GetDeviceStatus(string HttpOutput)
        {
            DeviceStatus dStatus = null;
            try
            {
                //HTTP return info and convert to string below.
                if (HttpOutput != string.Empty)
                {
                    dStatus = new DeviceStatus();
                    dStatus.Data = new DeviceStatusData();

                    try
                    {
                        // A parse failure gives null here, unlike GetLogFilename and
                        // LoginAuthorization. On success Data comes only from the JSON, so it is
                        // null when the reply has no "data" key.
                        dStatus = JsonConvert.DeserializeObject<DeviceStatus>(HttpOutput);
                    }
                    catch
                    {
                        dStatus = null;
                    }
                }
                return dStatus;
            }
            catch(Exception Ex)
            {
                Console.WriteLine(Ex.Message);
                return dStatus;
            }
        }

        //Get Network Status output
        public NetworkStatus GetNetworkStatus(string HttpOutput)
        {
            NetworkStatus netStatus = null;
            try
            {
                //HTTP return info and convert to string below.
                if (HttpOutput != string.Empty)
                {
                    netStatus = new NetworkStatus();
                    netStatus.Data = new NetworkStatusData();

                    try
                    {
                        // Follows the same null-on-failure rule as GetDeviceStatus. A reply
                        // without "data" leaves Data null, and GetNetworkSummary cannot take a
                        // null Data.
                        netStatus = JsonConvert.DeserializeObject<NetworkStatus>(HttpOutput);

                    }
                    catch
                    {
                        netStatus = null;
                    }
                }
                return netStatus;
            }
            catch(Exception Ex)
            {
                Console.WriteLine(Ex.Message);
                return netStatus;
            }
        }

        public TimeDateInfo GetTimeDateInfo(string HttpOutput)
        {
            TimeDateInfo datetimeInfo = null;
            try
            {
                if (HttpOutput != string.Empty)
                {
                    datetimeInfo = new TimeDateInfo();
                    datetimeInfo.Data = new TimeDateData();
                    datetimeInfo.Data.CurrentTZ = new TimeDateDataTZ();

                    try
                    {
                        // Data and CurrentTZ come only from the JSON. GetTimeDateSummary reads
                        // Data.CurrentTZ, so a reply lacking either part makes it throw.
                        datetimeInfo = JsonConvert.DeserializeObject<TimeDateInfo>(HttpOutput);
                    }
                    catch
                    {
                        datetimeInfo = null;
                    }
                }
                return datetimeInfo;
            }
            catch (Exception Ex)
            {
                Console.WriteLine(Ex.Message);
                // Outer failures also give null, the same as a failed parse.
                return null;
            }
        }

        public SystemSetup GetSystemSetupInfo(string HttpOutput)
        {
            SystemSetup syssetupInfo = null;
            try
            {
                if (HttpOutput != string.Empty)
                {
                    syssetupInfo = new SystemSetup();
                    syssetupInfo.Data = new SystemSetupData();
                    syssetupInfo.Data.AutoUpdate = new SystemSetupUpdate();

                    try
                    {
                        // GetAUpdateSummary reads Data.AutoUpdate, so both parts must be present
                        // in the JSON for a summary.
                        syssetupInfo = JsonConvert.DeserializeObject<SystemSetup>(HttpOutput);
                    }
                    catch
                    {
                        syssetupInfo = null;
                    }
                }
                return syssetupInfo;
            }
            catch (Exception Ex)
            {
                Console.WriteLine(Ex.Message);
                return null;
            }
        }

        private static byte[] StringToByteArray(String hex)
        {
            // Turns each pair of hex digits into one byte, e.g. "0aff" gives 0x0A and 0xFF. An odd
            // length makes the last Substring run past the end and throw, and a non-hex pair
            // throws FormatException.
            int byteNumber = hex.Length;
            byte[] bytes = new byte[byteNumber / 2];
            for (int i = 0; i < byteNumber; i += 2)
            {
                bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
            }
            return bytes;
        }

        /// <summary>
        /// Both arguments are hex strings: MacHash becomes the HMAC key and DK the message. The
        /// 32-byte result comes back as 64 lower-case hex digits.
        /// </summary>
        public string GetHmacSha256(string MacHash, string DK)
        {
            byte[] key = StringToByteArray(MacHash);

            byte[] input = StringToByteArray(DK);

            byte[] output;
            using (var hmac = new HMACSHA256(key))
            {
                output = hmac.ComputeHash(input);
            }

            var sb = BitConverter.ToString(output).Replace("-", "").ToLower();
            return sb;
        }

        //Use SHA256 to hash the secret key
        public string GetSecret(string SecretKey)
        {
            // Hashes the UTF-8 bytes of the key and returns 64 hex digits. "x2" already writes
            // lower case, so ToLower leaves the text as it is.
            using (SHA256Managed sha256 = new SHA256Managed())
            {
                byte[] secretKeyHash = sha256.ComputeHash(Encoding.UTF8.GetBytes(SecretKey));
                var SecretKeyHashString = new StringBuilder(secretKeyHash.Length * 2);

                foreach (byte b in secretKeyHash)
                {
                    SecretKeyHashString.Append(b.ToString("x2"));
                }

                return SecretKeyHashString.ToString().ToLower();
            }
        }

        public string GetDK(string Password, string Rand)
        {
            // Rand is read as hex for the salt. Rfc2898DeriveBytes rejects a salt shorter than 8
            // bytes, so Rand needs at least 16 hex digits.
            byte[] salt = StringToByteArray(Rand);

            byte[] output;
            // Uses PBKDF2 with HMAC-SHA256 over ITERATIONS rounds and takes HASH_SIZE bytes. The
            // 64-digit hex result has the same form GetHmacSha256 expects for its DK argument.
            using (var pbkdf2 = new Rfc2898DeriveBytes(Password, salt, ITERATIONS, HashAlgorithmName.SHA256))
            {
                output = pbkdf2.GetBytes(HASH_SIZE);
            }

            var sb = BitConverter.ToString(output).Replace("-", "").ToLower();
            return sb;
        }

        public string GetNetworkSummary(NetworkStatusData Data)
        {
            string ResultsOut = string.Empty;

            string Newline = System.Environment.NewLine;

            // "{0,15}" right-aligns each label in 15 characters, e.g. "DNS1" gets 11 leading
            // spaces, so the colons line up. Null values print as nothing, but a null Data throws.
            ResultsOut = ResultsOut + string.Format("{0,15} : {1}{2}", "Hostname", Data.Hostname, Newline);
            ResultsOut = ResultsOut + string.Format("{0,15} : {1}{2}", "Domain", Data.Domain, Newline);
            ResultsOut = ResultsOut + string.Format("{0,15} : {1}{2}", "IpAddress", Data.IpAddress, Newline);
            ResultsOut = ResultsOut + string.Format("{0,15} : {1}{2}", "IpMask", Data.IpMask, Newline);
            ResultsOut = ResultsOut + string.Format("{0,15} : {1}{2}", "DefGateway", Data.DefGateway, Newline);
            ResultsOut = ResultsOut + string.Format("{0,15} : {1}{2}", "DNS1", Data.DNS1, Newline);
            ResultsOut = ResultsOut + string.Format("{0,15} : {1}{2}", "DNS2", Data.DNS2, Newline);
            ResultsOut = ResultsOut + string.Format("{0,15} : {1}{2}", "DHCP", Data.DHCP, Newline);
            ResultsOut = ResultsOut + string.Format("{0,15} : {1}{2}", "CDP", Data.CDP, Newline);
            ResultsOut = ResultsOut + string.Format("{0,15} : {1}{2}", "LLDP", Data.LLDP, Newline);
            ResultsOut = ResultsOut + string.Format("{0,15} : {1}{2}", "MacAddress", Data.MacAddress, Newline);

            return ResultsOut;
        }

        /// <summary>
        /// Data.CurrentTZ must be set or this throws, while the other fields may be null.
        /// "CurrentTimeZone" is exactly 15 characters, so it fills the label width.
        /// </summary>
        public string GetTimeDateSummary(TimeDateData Data)
        {
            string ResultsOut = string.Empty;

            string Newline = System.Environment.NewLine;

            ResultsOut = ResultsOut + string.Format("{0,15} : {1}{2}", "CurrentTime", Data.CurrentTime, Newline);
            ResultsOut = ResultsOut + string.Format("{0,15} : {1}{2}", "CurrentDate", Data.CurrentDate, Newline);
            ResultsOut = ResultsOut + string.Format("{0,15} : {1}{2}", "CurrentTimeZone", Data.CurrentTZ.CurrentTimeZone, Newline);
            ResultsOut = ResultsOut + string.Format("{0,15} : {1}{2}", "SNTP_Enabled", Data.SNTP_Enabled, Newline);
            ResultsOut = ResultsOut + string.Format("{0,15} : {1}{2}", "SNTP_Server", Data.SNTP_Server, Newline);
            ResultsOut = ResultsOut + string.Format("{0,15} : {1}{2}", "TimeFormat", Data.TimeFormat, Newline);
            ResultsOut = ResultsOut + string.Format("{0,15} : {1}{2}", "DateFormat", Data.DateFormat, Newline);

            return ResultsOut;
        }

        /// <summary>
        /// Prints nine of the version fields and leaves out RecoveryVersion and the model, serial
        /// and status fields.
        /// </summary>
        public string GetVersionSummary(DeviceStatusData Data)
        {
            string ResultsOut = string.Empty;

            string Newline = System.Environment.NewLine;

            ResultsOut = ResultsOut + string.Format("{0,15} : {1}{2}", "FirmwareVersion", Data.FirmwareVersion, Newline);
            ResultsOut = ResultsOut + string.Format("{0,15} : {1}{2}", "AndroidVersion", Data.AndroidVersion, Newline);
            ResultsOut = ResultsOut + string.Format("{0,15} : {1}{2}", "SystemVersion", Data.SystemVersion, Newline);
            ResultsOut = ResultsOut + string.Format("{0,15} : {1}{2}", "UBootVersion", Data.UBootVersion, Newline);
            ResultsOut = ResultsOut + string.Format("{0,15} : {1}{2}", "PanelVersion", Data.PanelVersion, Newline);
            ResultsOut = ResultsOut + string.Format("{0,15} : {1}{2}", "KernelVersion", Data.KernelVersion, Newline);
            ResultsOut = ResultsOut + string.Format("{0,15} : {1}{2}", "HardwareVersion", Data.HardwareVersion, Newline);
            ResultsOut = ResultsOut + string.Format("{0,15} : {1}{2}", "AVSVersion", Data.AVSVersion, Newline);
            ResultsOut = ResultsOut + string.Format("{0,15} : {1}{2}", "ZoomAPKVersion", Data.ZoomAPKVersion, Newline);

            return ResultsOut;
        }

        /// <summary>
        /// Every line reads through Data.AutoUpdate, so it must not be null.
        /// </summary>
        public string GetAUpdateSummary(SystemSetupData Data)
        {
            string ResultsOut = string.Empty;

            string Newline = System.Environment.NewLine;

            ResultsOut = ResultsOut + string.Format("{0,15} : {1}{2}", "Enable", Data.AutoUpdate.Enable, Newline);
            ResultsOut = ResultsOut + string.Format("{0,15} : {1}{2}", "Enable_Firmware", Data.AutoUpdate.Enable_Firmware, Newline);
            ResultsOut = ResultsOut + string.Format("{0,15} : {1}{2}", "Enable_APK", Data.AutoUpdate.Enable_APK, Newline);
            ResultsOut = ResultsOut + string.Format("{0,15} : {1}{2}", "Firmware_Url", Data.AutoUpdate.Firmware_Url, Newline);
            ResultsOut = ResultsOut + string.Format("{0,15} : {1}{2}", "Apk_Url", Data.AutoUpdate.Apk_Url, Newline);
            ResultsOut = ResultsOut + string.Format("{0,15} : {1}{2}", "DayOfWeek", Data.AutoUpdate.DayOfWeek, Newline);
            ResultsOut = ResultsOut + string.Format("{0,15} : {1}{2}", "TimeOfDay", Data.AutoUpdate.TimeOfDay, Newline);
            ResultsOut = ResultsOut + string.Format("{0,15} : {1}{2}", "Interval", Data.AutoUpdate.Interval, Newline);

            return ResultsOut;
        }

    }
}
