/*
 * Queries a networked display over HTTP and turns its replies into objects. GetDeviceInfo fetches
 * a plain-text product-info page through GetProductInfo. It pulls Product, BaseProduct, MAC and,
 * in the IP overload, Year out with regexes, stores them in this instance's properties, and
 * registers a DiscoveredDevice with the shared GlobalVars singleton. The other parsing methods
 * take response text fetched elsewhere and deserialize it with Json.NET into the status, network,
 * time and setup classes, and the Get...Summary methods render those as aligned "name : value"
 * text. The hash helpers take and return lowercase hex, so one helper's output can feed another's
 * input.
 */
using MiveLor.Helpers.AutoDiscover;
using FlexCare.Helpers;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;

namespace FlexCare.VersionInfo
{
    /// <summary>
    /// Holds the last device queried. Device, FirmwareVer and HostName raise PropertyChanged, while
    /// IpAddress, MacAddress, Product and BaseProduct change silently. Values persist across calls,
    /// so an instance reused for several devices keeps any field that a later response does not
    /// match.
    /// </summary>
    public class UC2DeviceInfo : INotifyPropertyChanged
    {
        #region HashSHA256 
        /// <summary>
        /// Byte length of the key GetDK derives; 32 bytes format to 64 hex characters.
        /// </summary>
        private const int HASH_SIZE = 32;
        /// <summary>
        /// PBKDF2 round count GetDK uses; a different count yields a different key for the same
        /// password and salt.
        /// </summary>
        private const int ITERATIONS = 10000;
        #endregion

        #region Properties
        /// <summary>
        /// Shared singleton that both GetDeviceInfo overloads add their DiscoveredDevice to.
        /// </summary>
        GlobalVars GV = GlobalVars.Instance;
        private DiscoveredDevice _Device;
        public DiscoveredDevice Device
        {
            get => _Device;
            set
            {
                _Device = value;
                RaisePropertyChanged();
            }
        }

        private string _IpAddress;
        public string IpAddress
        {
            get => _IpAddress;
            set => _IpAddress = value;
        }
        private string _macAddress;
        public string MacAddress
        {
            get => _macAddress;
            set => _macAddress = value;
        }
        private string _firmwareVer;
        public string FirmwareVer
        {
            get => _firmwareVer;
            set
            {
                _firmwareVer = value;
                RaisePropertyChanged();
            }
        }
        private string _hostName;
        public string HostName
        {
            get => _hostName;
            set
            {
                _hostName = value;
                RaisePropertyChanged();
            }
        }
        private string _product;
        public string Product
        {
            get => _product;
            set => _product = value;
        }
        private string _baseProduct;
        public string BaseProduct
        {
            get => _baseProduct;
            set => _baseProduct = value;
        }
        #endregion

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName supplies the calling property's name, so setters call this with no
        /// argument; the null-conditional invoke does nothing when there are no subscribers.
        /// </summary>
        protected virtual void RaisePropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string PropertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(PropertyName));
        }
        #endregion

        #region Constructor
        /// <summary>
        /// All properties start null until a GetDeviceInfo call or a caller sets them.
        /// </summary>
        public UC2DeviceInfo() { }
        #endregion

        #region Methods 
        /// <summary>
        /// Gets the device host name given the ip address. 
        /// Will return the first part of the name before the '.' if fully qualified.
        /// </summary>
        /// <param name="IpAddress"></param>
        /// <returns></returns>
        public string GetDeviceHost(string IpAddress)
        {
            string deviceHostName = string.Empty;
            try
            {
                // Reverse DNS lookup. A malformed string makes IPAddress.Parse throw
                // FormatException, and that, like a failed lookup, is caught below.
                IPHostEntry host = Dns.GetHostEntry(IPAddress.Parse(IpAddress));
                // Keeps only the label before the first dot, so "abc.def.ghi" becomes "abc". A
                // name with no dot (index -1) or one starting with a dot (index 0) is returned
                // whole.
                int index = host.HostName.IndexOf(".");
                if (index > 0) { deviceHostName = host.HostName.Substring(0, index); }
                else deviceHostName = host.HostName;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                // Any failure yields the literal "Unknown" rather than an exception or an empty
                // string.
                deviceHostName = "Unknown";
            }
            return deviceHostName;
        }
        /// <summary>
        /// Gets the device information from a rest call to the UC2 interface.
        /// </summary>
        /// <param name="DeviceData"></param>
        public void GetDeviceInfo(DisplayClientData DeviceData)
        {
            // Copies the client's IP, MAC and firmware first; MacAddress is replaced below if the
            // device reports its own MAC.
            IpAddress = DeviceData.IP;
            MacAddress = DeviceData.MAC;
            FirmwareVer = DeviceData.Fw;
            // An empty result means the HTTP request failed; then nothing is parsed or registered,
            // and only the three properties set above change.
            string contents = GetProductInfo(IpAddress);
            if (contents != string.Empty)
            {
                // Product may contain spaces, BaseProduct allows hyphens and MAC allows colons;
                // each capture stops at the first character outside its class, such as a line
                // break.
                string productPattern = @"(?:Product=)(?<product>[\w\x20]+)";
                string baseProductPattern = @"(?:BaseProduct=)(?<base>[\w\d-]+)";
                string macPattern = @"(?:MAC=)(?<mac>[\d\w:]+)";
                // Never filled in this overload, so BuildDate is always empty here.
                string year = string.Empty;

                // Each field is assigned only on a match, so a missing key leaves the value from
                // DeviceData or from an earlier call.
                Match productMatch = Regex.Match(contents, productPattern);
                if (productMatch.Success)
                    Product = productMatch.Groups["product"].Value;

                Match baseMatch = Regex.Match(contents, baseProductPattern);
                if (baseMatch.Success)
                    BaseProduct = baseMatch.Groups["base"].Value;

                Match macMatch = Regex.Match(contents, macPattern);
                if (macMatch.Success)
                    MacAddress = macMatch.Groups["mac"].Value;

                // HostName is not looked up in this overload, so it carries whatever an earlier
                // call or caller set, possibly null. The id is "E_" plus the MAC with colons
                // removed, e.g. six colon-separated hex pairs become "E_" and 12 hex digits.
                // BaseMacAddress keeps the colon form. MacAddress must be non-null here, since
                // Replace is called on it.
                DiscoveredDevice discDevice = new DiscoveredDevice(IPAddress.Parse(IpAddress), HostName, Product, "E_" + MacAddress.Replace(":", ""))
                {
                    ModelName = BaseProduct,
                    Firmware = !string.IsNullOrEmpty(FirmwareVer) ? FirmwareVer : "Unknown",
                    BuildDate = year,
                    MacAddress = PhysicalAddress.Parse(MacAddress.Replace(":", "")),
                    BaseMacAddress = MacAddress,
                    SerialNumber = string.Empty,
                    TSID = "N/A"
                };

                // Registers the built device in the shared GlobalVars singleton so it is visible
                // beyond this instance.
                GV.AddDiscoveredDisplays(discDevice);
            }
        }
        /// <summary>
        /// Gets the device information from a rest call to the UC2 interface.
        /// </summary>
        /// <param name="IpAddress"></param>
        public void GetDeviceInfo(IPAddress IpAddress)
        {
            // Stores the string form so the properties match what the DisplayClientData overload
            // stores.
            this.IpAddress = IpAddress.ToString();
            // Same empty-string failure check as the other overload.
            string contents = GetProductInfo(IpAddress.ToString());
            if (contents != string.Empty)
            {
                // The reverse lookup runs only after the device answered; unlike GetDeviceHost, a
                // lookup failure here is not caught and reaches the caller.
                IPHostEntry host = Dns.GetHostEntry(IpAddress);
                // Same first-label rule as GetDeviceHost, assigned through HostName so
                // PropertyChanged fires.
                int index = host.HostName.IndexOf(".");
                if (index > 0) { HostName = host.HostName.Substring(0, index); }
                else HostName = host.HostName;

                string productPattern = @"(?:Product=)(?<product>[\w\x20]+)";
                string baseProductPattern = @"(?:BaseProduct=)(?<base>[\w\d-]+)";
                string macPattern = @"(?:MAC=)(?<mac>[\d\w:]+)";
                // Year is read only in this overload and becomes BuildDate; it takes digits only
                // and stays empty if absent.
                string yearPattern = @"(?:Year=)(?<year>[\d]+)";
                string year = string.Empty;

                Match productMatch = Regex.Match(contents, productPattern);
                if (productMatch.Success)
                    Product = productMatch.Groups["product"].Value;

                Match baseMatch = Regex.Match(contents, baseProductPattern);
                if (baseMatch.Success)
                    BaseProduct = baseMatch.Groups["base"].Value;

                Match macMatch = Regex.Match(contents, macPattern);
                if (macMatch.Success)
                    MacAddress = macMatch.Groups["mac"].Value;

                Match yearMatch = Regex.Match(contents, yearPattern);
                if (yearMatch.Success)
                    year = yearMatch.Groups["year"].Value;

                // Unlike the other overload, Firmware and SerialNumber are fixed to "Unknown" and
                // BaseMacAddress is not set; the same colon-stripped id scheme applies.
                DiscoveredDevice discDevice = new DiscoveredDevice(IpAddress, HostName, Product, "E_" + MacAddress.Replace(":", ""))
                {
                    ModelName = BaseProduct,
                    Firmware = "Unknown",
                    BuildDate = year,
                    MacAddress = PhysicalAddress.Parse(MacAddress.Replace(":", "")),
                    SerialNumber = "Unknown",
                    TSID = "N/A"
                };

                GV.AddDiscoveredDisplays(discDevice);
            }
        }
        private string GetProductInfo(string IpAddress)
        {
            try
            {
                // Plain HTTP GET of the device's product-info page, with the address inserted
                // as-is as the URL host.
                Uri uri = new Uri($"http://{IpAddress}/manager?action=productinfo");

                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(uri);
                httpWebRequest.Method = "GET";
                // Milliseconds; a device that does not answer within 5 seconds raises a
                // WebException, handled below.
                httpWebRequest.Timeout = 5000;

                // Get the response
                HttpWebResponse httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                // Reads the whole body as one string; the regexes in GetDeviceInfo scan it for
                // key=value pairs.
                StreamReader sr = new StreamReader(httpResponse.GetResponseStream());
                string results = sr.ReadToEnd();
                // Closing the response also releases its stream.
                httpResponse.Close();
                return results;
            }
            catch (WebException e)
            {
                Console.WriteLine(e.Message);
                // The empty string is the failure signal both GetDeviceInfo overloads test for.
                // Non-success HTTP statuses also end here, because GetResponse throws WebException
                // for them; other exception types are not caught.
                return string.Empty;
            }
        }

        /// <summary>
        /// Extracts realm= and rand= tokens from a response body. Returns null for an empty body or
        /// when either token is missing, so callers must check for null.
        /// </summary>
        public LoginRealmRand GetRealmRand(string HttpOutput)
        {
            LoginRealmRand loginRealmRand = null;
            try
            {
                if (HttpOutput != string.Empty)
                {
                    // Realm may contain hyphens; rand takes only letters, digits and underscores.
                    // The first occurrence of each wins.
                    string patternRealm = @"(?:realm=)(?<realm>[-\d\w]+)";
                    Match matchrealm = Regex.Match(HttpOutput, patternRealm);

                    string patternrand = @"(?:rand=)(?<rand>[\d\w]+)";
                    Match matchrand = Regex.Match(HttpOutput, patternrand);

                    if (matchrealm.Success && matchrand.Success)
                    {
                        loginRealmRand = new LoginRealmRand()
                        {
                            Realm = matchrealm.Groups["realm"].Value,
                            Rand = matchrand.Groups["rand"].Value,
                        };
                    }
                }
                return loginRealmRand;
            }

            catch (WebException e)
            {
                Console.WriteLine(e.Message);
                return new LoginRealmRand() { Error = e.Message };
            }

        }
        /// <summary>
        /// Returns null for an empty string, otherwise the deserialized object.
        /// </summary>
        public LoginAuthResponse LoginAuthorization(string HttpOutput)
        {
            LoginAuthResponse LAR = null;
            try
            {
                if (HttpOutput != string.Empty)
                {
                    // Removes every parenthesis, unwrapping a body like ({"res":"ok"}) to plain
                    // JSON; parentheses inside values are removed too.
                    HttpOutput = HttpOutput.Replace("(", "").Replace(")", "");
                    LAR = new LoginAuthResponse();
                    // If deserialization throws, LAR still holds the empty object from the line
                    // above. A malformed body therefore returns an object with null res and msg
                    // rather than null.
                    LAR = JsonConvert.DeserializeObject<LoginAuthResponse>(HttpOutput);
                }
                return LAR;
            }
            catch { return LAR; }
        }
        public DownloadResponse GetLogFilename(string HttpOutput)
        {
            DownloadResponse DR = null;
            try
            {
                if (HttpOutput != string.Empty)
                {
                    // On a parse failure the catch returns this placeholder, whose data is
                    // non-null with null errcode and filename. A successful parse replaces it
                    // entirely, and data is then null if the JSON has no data key.
                    DR = new DownloadResponse() { data = new DownloadData() };
                    DR = JsonConvert.DeserializeObject<DownloadResponse>(HttpOutput);
                }
                return DR;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return DR;
            }
        }

        /// <summary>
        /// Returns null for empty input or malformed JSON, otherwise the parsed status.
        /// </summary>
        public DeviceStatus GetDeviceStatus(string HttpOutput)
        {
            DeviceStatus DevStatus = null;
            try
            {
                if (HttpOutput != string.Empty)
                {
                    // Overwritten on both paths below, either by the parsed object or by null from
                    // the inner catch, so this placeholder never reaches the caller.
                    DevStatus = new DeviceStatus() { Data = new DeviceStatusData() };
                    try
                    {
                        // A null HttpOutput passes the empty check and also lands in the inner
                        // catch, since Json.NET rejects null input.
                        DevStatus = JsonConvert.DeserializeObject<DeviceStatus>(HttpOutput);
                    }
                    catch { DevStatus = null; }
                }
                return DevStatus;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return DevStatus;
            }
        }

        public NetworkStatus GetNetworkStatus(string HttpOutput)
        {
            NetworkStatus devNetInfo = null;

            try
            {
                if (HttpOutput != string.Empty)
                {
                    // As in GetDeviceStatus, the inner catch turns any parse failure into null.
                    devNetInfo = new NetworkStatus() { Data = new NetworkStatusData() };
                    try
                    {
                        devNetInfo = JsonConvert.DeserializeObject<NetworkStatus>(HttpOutput);
                    }
                    catch { devNetInfo = null; }
                }
                return devNetInfo;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return devNetInfo;
            }
        }

        public TimeDateInfo GetTimeDateInfo(string HttpOutput)
        {
            TimeDateInfo tdevInfo = null;

            try
            {
                if (HttpOutput != string.Empty)
                {
                    // The prebuilt nested objects are discarded on both paths. A parsed result has
                    // CurrentTZ only if the JSON holds a timezone object, which GetTimeDateSummary
                    // requires.
                    tdevInfo = new TimeDateInfo() { Data = new TimeDateData() { CurrentTZ = new TimeDateDataTZ() } };
                    try
                    {
                        tdevInfo = JsonConvert.DeserializeObject<TimeDateInfo>(HttpOutput);
                    }
                    catch { tdevInfo = null; }
                }
                return tdevInfo;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return null;
            }
        }

        public SystemSetup GetSystemSetupInfo(string HttpOutput)
        {
            SystemSetup sysSetupInfo = null;

            try
            {
                if (HttpOutput != string.Empty)
                {
                    // As above, a parsed result has AutoUpdate only if the JSON supplies it, and
                    // GetAUpdateSummary dereferences it.
                    sysSetupInfo = new SystemSetup() { Data = new SystemSetupData() { AutoUpdate = new SystemSetupUpdate() } };
                    try
                    {
                        sysSetupInfo = JsonConvert.DeserializeObject<SystemSetup>(HttpOutput);
                    }
                    catch { sysSetupInfo = null; }
                }
                return sysSetupInfo;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return null;
            }
        }

        #region HmacSHA256 
        /// <summary>
        /// Turns a hex string into bytes two characters at a time, e.g. "0aff" gives {0x0A, 0xFF};
        /// either letter case parses. An odd length makes the last Substring throw, and a non-hex
        /// pair makes Convert.ToByte throw FormatException.
        /// </summary>
        private static byte[] StringToByteArray(string hex)
        {
            int NumberChars = hex.Length;
            byte[] bytes = new byte[NumberChars / 2];
            for (int i = 0; i < NumberChars; i += 2)
            {
                bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
            }
            return bytes;
        }

        /// <summary>
        /// HMAC-SHA256 keyed with the bytes of MacHash over the bytes of DK; both inputs must be
        /// even-length hex. Returns 64 lowercase hex characters.
        /// </summary>
        public string GetHmacSha256(string MacHash, string DK)
        {
            byte[] secrethex = StringToByteArray(MacHash);
            byte[] DKhex = StringToByteArray(DK);
            byte[] computedHash;

            using (var hmacsha256 = new HMACSHA256(secrethex))
            {
                computedHash = hmacsha256.ComputeHash(DKhex);
            }

            // BitConverter produces "0A-FF"-style text; dropping the dashes and lowering gives
            // "0aff".
            string hash = BitConverter.ToString(computedHash).Replace("-", "").ToLower();

            return hash;
        }

        /// <summary>
        /// SHA-256 of the UTF-8 bytes of SecretKey, returned as 64 lowercase hex characters. Unlike
        /// the other helpers, its input is plain text, not hex.
        /// </summary>
        public string GetSecret(string SecretKey)
        {
            byte[] HashValue;

            SHA256Managed crypt256 = new SHA256Managed();
            try
            {
                HashValue = crypt256.ComputeHash(Encoding.UTF8.GetBytes(SecretKey));

                StringBuilder HashString256 = new StringBuilder(HashValue.Length * 2);

                foreach (byte b in HashValue)
                {
                    // "x2" already yields lowercase two-digit pairs, so the final ToLower leaves
                    // the text unchanged.
                    HashString256.Append(b.ToString("x2"));
                }

                return HashString256.ToString().ToLower();
            }
            finally
            {
                // Dispose runs even if hashing throws.
                crypt256?.Dispose();
            }
        }

        /// <summary>
        /// PBKDF2 over Password, with the hex-decoded Rand as salt and ITERATIONS rounds of
        /// HMAC-SHA256, returning HASH_SIZE bytes as 64 lowercase hex characters. The result fits
        /// GetHmacSha256's DK parameter. Rand must decode to at least 8 bytes (16 hex characters),
        /// or the Rfc2898DeriveBytes constructor throws.
        /// </summary>
        public string GetDK(string Password, string Rand)
        {
            byte[] randHex = StringToByteArray(Rand);
            byte[] result;
            using (var rfc = new Rfc2898DeriveBytes(Password, randHex, ITERATIONS, HashAlgorithmName.SHA256))
            {
                result = rfc.GetBytes(HASH_SIZE);
            }
            string DK = BitConverter.ToString(result).Replace("-", "").ToLower();

            return DK;
        }
        #endregion

        #region Device Get Methods
        /// <summary>
        /// Builds one line per field: the label right-aligned in 15 characters, then " : " and the
        /// value, so "DNS1" gets 11 leading spaces. Null strings print as empty and bools as True
        /// or False; Data itself must be non-null.
        /// </summary>
        public string GetNetworkSummary(NetworkStatusData Data)
        {
            string info = string.Empty;
            string lf = Environment.NewLine;

            info += $"{"Hostname",15} : {Data.Hostname}{lf}";
            info += $"{"Domain",15} : {Data.Domain}{lf}";
            info += $"{"IpAddress",15} : {Data.IpAddress}{lf}";
            info += $"{"IpMask",15} : {Data.IpMask}{lf}";
            info += $"{"DefGateway",15} : {Data.DefGateway}{lf}";
            info += $"{"DNS1",15} : {Data.DNS1}{lf}";
            info += $"{"DNS2",15} : {Data.DNS2}{lf}";
            info += $"{"DHCP",15} : {Data.DHCP}{lf}";
            info += $"{"CDP",15} : {Data.CDP}{lf}";
            info += $"{"LLDP",15} : {Data.LLDP}{lf}";
            info += $"{"MacAddress",15} : {Data.MacAddress}{lf}";

            return info;
        }
        /// <summary>
        /// Same layout as GetNetworkSummary.
        /// </summary>
        public string GetTimeDateSummary(TimeDateData Data)
        {
            string info = string.Empty;
            string lf = Environment.NewLine;

            info += $"{"CurrentTime",15} : {Data.CurrentTime}{lf}";
            info += $"{"CurrentDate",15} : {Data.CurrentDate}{lf}";
            // Data.CurrentTZ must be non-null here, or this line throws NullReferenceException.
            info += $"{"CurrentTimeZone",15} : {Data.CurrentTZ.CurrentTimeZone}{lf}";
            info += $"{"SNTP_Enabled",15} : {Data.SNTP_Enabled}{lf}";
            info += $"{"SNTP_Server",15} : {Data.SNTP_Server}{lf}";
            info += $"{"TimeFormat",15} : {Data.TimeFormat}{lf}";
            info += $"{"DateFormat",15} : {Data.DateFormat}{lf}";

            return info;
        }
        /// <summary>
        /// Same layout, covering only the version fields; model, serial number and the other status
        /// fields are left out.
        /// </summary>
        public string GetVersionSummary(DeviceStatusData Data)
        {
            string info = string.Empty;
            string lf = Environment.NewLine;

            info += $"{"FirmwareVersion",15} : {Data.FirmwareVersion}{lf}";
            info += $"{"AndroidVersion",15} : {Data.AndroidVersion}{lf}";
            info += $"{"SystemVersion",15} : {Data.SystemVersion}{lf}";
            info += $"{"UBootVersion",15} : {Data.UBootVersion}{lf}";
            info += $"{"PanelVersion",15} : {Data.PanelVersion}{lf}";
            info += $"{"KernelVersion",15} : {Data.KernelVersion}{lf}";
            info += $"{"HardwareVersion",15} : {Data.HardwareVersion}{lf}";
            info += $"{"AVSVersion",15} : {Data.AVSVersion}{lf}";
            info += $"{"ZoomAPKVersion",15} : {Data.ZoomAPKVersion}{lf}";

            return info;
        }
        /// <summary>
        /// Same layout over Data.AutoUpdate, which must be non-null.
        /// </summary>
        public string GetAUpdateSummary(SystemSetupData Data)
        {
            string info = string.Empty;
            string lf = Environment.NewLine;

            info += $"{"Enable",15} : {Data.AutoUpdate.Enable}{lf}";
            info += $"{"Enable_Firmware",15} : {Data.AutoUpdate.Enable_Firmware}{lf}";
            info += $"{"Enable_APK",15} : {Data.AutoUpdate.Enable_APK}{lf}";
            info += $"{"Firmware_Url",15} : {Data.AutoUpdate.Firmware_Url}{lf}";
            info += $"{"Apk_Url",15} : {Data.AutoUpdate.Apk_Url}{lf}";
            info += $"{"DayOfWeek",15} : {Data.AutoUpdate.DayOfWeek}{lf}";
            info += $"{"TimeOfDay",15} : {Data.AutoUpdate.TimeOfDay}{lf}";
            info += $"{"Interval",15} : {Data.AutoUpdate.Interval}{lf}";

            return info;
        }
        #endregion
        #endregion
    }

    /// <summary>
    /// GetRealmRand fills Realm and Rand only together; Error is set only on its catch path.
    /// </summary>
    public class LoginRealmRand
    {
        public string Realm { get; set; }
        public string Rand { get; set; }
        public string Error { get; set; }
    }
    /// <summary>
    /// Property names equal the JSON keys, so Json.NET binds them without attributes; both stay
    /// null if a key is absent.
    /// </summary>
    public class LoginAuthResponse
    {
        public string res { get; set; }
        public string msg { get; set; }
    }

    public class DownloadResponse
    {
        /// <summary>
        /// An int, so a non-numeric value makes deserialization fail and GetLogFilename return its
        /// placeholder.
        /// </summary>
        public int result { get; set; }
        public string msg { get; set; }
        public DownloadData data { get; set; }
    }
    public class DownloadData
    {
        public string errcode { get; set; }
        public string filename { get; set; }
    }

    #region Device Status structure
    /// <summary>
    /// The message key here is "mes", whereas TimeDateInfo reads "msg". NullValueHandling.Ignore
    /// skips JSON nulls, so the int keeps 0 instead of failing on null.
    /// </summary>
    public class DeviceStatus
    {
        [JsonProperty("result", NullValueHandling = NullValueHandling.Ignore)]
        public int Results { get; set; }
        [JsonProperty("mes", NullValueHandling = NullValueHandling.Ignore)]
        public string Message { get; set; }

        [JsonProperty("data", NullValueHandling = NullValueHandling.Ignore)]
        public DeviceStatusData Data { get; set; }
    }

    /// <summary>
    /// Maps snake_case keys to these properties; absent keys leave strings null and SleepStatus at
    /// 0.
    /// </summary>
    public class DeviceStatusData
    {
        [JsonProperty("model", NullValueHandling = NullValueHandling.Ignore)]
        public string ModelName { get; set; }
        [JsonProperty("occupancy_status", NullValueHandling = NullValueHandling.Ignore)]
        public string OccupancyStatus { get; set; }
        [JsonProperty("serial_number", NullValueHandling = NullValueHandling.Ignore)]
        public string SerialNumber { get; set; }
        [JsonProperty("firmware_version", NullValueHandling = NullValueHandling.Ignore)]
        public string FirmwareVersion { get; set; }
        [JsonProperty("user_mode", NullValueHandling = NullValueHandling.Ignore)]
        public string UserMode { get; set; }
        [JsonProperty("language", NullValueHandling = NullValueHandling.Ignore)]
        public string Language { get; set; }
        [JsonProperty("sleep_status", NullValueHandling = NullValueHandling.Ignore)]
        public int SleepStatus { get; set; }

        [JsonProperty("android_ver", NullValueHandling = NullValueHandling.Ignore)]
        public string AndroidVersion { get; set; }
        [JsonProperty("system_ver", NullValueHandling = NullValueHandling.Ignore)]
        public string SystemVersion { get; set; }
        [JsonProperty("recovery_ver", NullValueHandling = NullValueHandling.Ignore)]
        public string RecoveryVersion { get; set; }
        [JsonProperty("uboot_ver", NullValueHandling = NullValueHandling.Ignore)]
        public string UBootVersion { get; set; }
        [JsonProperty("tp_ver", NullValueHandling = NullValueHandling.Ignore)]
        public string PanelVersion { get; set; }
        [JsonProperty("kernel_ver", NullValueHandling = NullValueHandling.Ignore)]
        public string KernelVersion { get; set; }
        [JsonProperty("hardware_ver", NullValueHandling = NullValueHandling.Ignore)]
        public string HardwareVersion { get; set; }
        [JsonProperty("avs_ver", NullValueHandling = NullValueHandling.Ignore)]
        public string AVSVersion { get; set; }
        [JsonProperty("zoom_apk_ver", NullValueHandling = NullValueHandling.Ignore)]
        public string ZoomAPKVersion { get; set; }
    }
    #endregion

    #region Network Status structure
    /// <summary>
    /// Same envelope as DeviceStatus, including the "mes" key.
    /// </summary>
    public class NetworkStatus
    {
        [JsonProperty("result", NullValueHandling = NullValueHandling.Ignore)]
        public int Results { get; set; }
        [JsonProperty("mes", NullValueHandling = NullValueHandling.Ignore)]
        public string Message { get; set; }

        [JsonProperty("data", NullValueHandling = NullValueHandling.Ignore)]
        public NetworkStatusData Data { get; set; }
    }
    /// <summary>
    /// Bools default to false when absent, so in GetNetworkSummary a missing key reads the same as
    /// false.
    /// </summary>
    public class NetworkStatusData
    {
        [JsonProperty("hostname", NullValueHandling = NullValueHandling.Ignore)]
        public string Hostname { get; set; }
        [JsonProperty("domain", NullValueHandling = NullValueHandling.Ignore)]
        public string Domain { get; set; }
        [JsonProperty("dns1", NullValueHandling = NullValueHandling.Ignore)]
        public string DNS1 { get; set; }
        [JsonProperty("dns2", NullValueHandling = NullValueHandling.Ignore)]
        public string DNS2 { get; set; }
        [JsonProperty("dhcp", NullValueHandling = NullValueHandling.Ignore)]
        public bool DHCP { get; set; }
        [JsonProperty("ip", NullValueHandling = NullValueHandling.Ignore)]
        public string IpAddress { get; set; }
        [JsonProperty("mask", NullValueHandling = NullValueHandling.Ignore)]
        public string IpMask { get; set; }
        [JsonProperty("gateway", NullValueHandling = NullValueHandling.Ignore)]
        public string DefGateway { get; set; }
        [JsonProperty("mac", NullValueHandling = NullValueHandling.Ignore)]
        public string MacAddress { get; set; }
        [JsonProperty("link_active", NullValueHandling = NullValueHandling.Ignore)]
        public bool LinkActive { get; set; }
        [JsonProperty("proxy", NullValueHandling = NullValueHandling.Ignore)]
        public string Proxy { get; set; }
        [JsonProperty("vlan_dhcp", NullValueHandling = NullValueHandling.Ignore)]
        public bool VLanDHCP { get; set; }
        [JsonProperty("vlan_static", NullValueHandling = NullValueHandling.Ignore)]
        public bool VLanStatic { get; set; }
        [JsonProperty("vlan_tag", NullValueHandling = NullValueHandling.Ignore)]
        public string VLanTag { get; set; }

        [JsonProperty("cdp", NullValueHandling = NullValueHandling.Ignore)]
        public bool CDP { get; set; }
        [JsonProperty("lldp", NullValueHandling = NullValueHandling.Ignore)]
        public bool LLDP { get; set; }
        [JsonProperty("802_1x", NullValueHandling = NullValueHandling.Ignore)]
        public bool N802_1X { get; set; }
        [JsonProperty("wifi_status", NullValueHandling = NullValueHandling.Ignore)]
        public bool WiFi_Status { get; set; }
        [JsonProperty("wifi_ip", NullValueHandling = NullValueHandling.Ignore)]
        public string WiFi_IpAddress { get; set; }
        [JsonProperty("wifi_mask", NullValueHandling = NullValueHandling.Ignore)]
        public string WiFi_IpMask { get; set; }
        [JsonProperty("wifi_gateway", NullValueHandling = NullValueHandling.Ignore)]
        public string WiFi_DefaultGateway { get; set; }
        [JsonProperty("wifi_dhcp", NullValueHandling = NullValueHandling.Ignore)]
        public string WiFi_DHCP { get; set; }
        [JsonProperty("wifi_dns1", NullValueHandling = NullValueHandling.Ignore)]
        public string WiFi_DNS1 { get; set; }
        [JsonProperty("wifi_dns2", NullValueHandling = NullValueHandling.Ignore)]
        public string WiFi_DNS2 { get; set; }
        [JsonProperty("wifi_mac", NullValueHandling = NullValueHandling.Ignore)]
        public string WiFi_MacAddress { get; set; }
    }
    #endregion

    #region TimeDate Info
    /// <summary>
    /// The envelope uses "msg" for the message key, unlike DeviceStatus and NetworkStatus.
    /// </summary>
    public class TimeDateInfo
    {
        [JsonProperty("result", NullValueHandling = NullValueHandling.Ignore)]
        public int Result { get; set; }
        [JsonProperty("msg", NullValueHandling = NullValueHandling.Ignore)]
        public string Message { get; set; }
        [JsonProperty("data", NullValueHandling = NullValueHandling.Ignore)]
        public TimeDateData Data { get; set; }
    }
    /// <summary>
    /// The setters translate numeric codes through the lookup tables below as Json.NET assigns
    /// them, and the getters return the translated text.
    /// </summary>
    public class TimeDateData
    {
        /// <summary>
        /// Default used when sntp is absent; it is lowercase, whereas mapped values are "True" or
        /// "False".
        /// </summary>
        private string _sntpEnabled = "false";
        private string _TimeFormat = string.Empty;
        private string _DateFormat = string.Empty;

        [JsonProperty("sntp", NullValueHandling = NullValueHandling.Ignore)]
        public string SNTP_Enabled
        {
            get => _sntpEnabled;
            // TryGetValue writes the mapped text, so "1" becomes "True"; an unmapped code writes
            // null into the field. NullValueHandling.Ignore keeps JSON nulls from reaching this
            // setter, where a null key would throw.
            set => ConvertToBoolean.TryGetValue(value, out _sntpEnabled);
        }

        [JsonProperty("sntp_server", NullValueHandling = NullValueHandling.Ignore)]
        public string SNTP_Server { get; set; }

        [JsonProperty("time_format", NullValueHandling = NullValueHandling.Ignore)]
        public string TimeFormat
        {
            get => _TimeFormat;
            // Time and date formats share one table, so "1" gives "24H" here and "6" gives
            // "YYYYMMDD" for a date; any code not in the table sets the field to null.
            set => DateTimeFormats.TryGetValue(value, out _TimeFormat);
        }

        [JsonProperty("date_format", NullValueHandling = NullValueHandling.Ignore)]
        public string DateFormat
        {
            get => _DateFormat;
            set => DateTimeFormats.TryGetValue(value, out _DateFormat);
        }

        [JsonProperty("timezone", NullValueHandling = NullValueHandling.Ignore)]
        public TimeDateDataTZ CurrentTZ { get; set; }

        [JsonProperty("cur_time", NullValueHandling = NullValueHandling.Ignore)]
        public string CurrentTime { get; set; }
        [JsonProperty("cur_date", NullValueHandling = NullValueHandling.Ignore)]
        public string CurrentDate { get; set; }

        /// <summary>
        /// Instance field initializers run before Json.NET calls the setters, so the tables exist
        /// when the codes arrive, even though they are declared after the properties.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, string> ConvertToBoolean = new System.Collections.Generic.Dictionary<string, string>() { { "0", "False" }, { "1", "True" } };
        /// <summary>
        /// Codes 2 and 3 have no entry, so they translate to null.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, string> DateTimeFormats = new System.Collections.Generic.Dictionary<string, string>()
        {
            { "0", "12H" },
            { "1", "24H" },
            { "4", "MMDDYY" },
            { "5", "DDMMYY" },
            { "6", "YYYYMMDD" }
        };
    }
    #endregion
}
