/*
 * Registers this machine with a remote registration service by posting a BSON-encoded device
 * request over HTTP, and reads or writes the related INI settings. GetFitcDetails builds the
 * request from the instance properties, the machine name, the boot time read through WMI and a
 * dotted MAC string, then branches on the status the service returns. In the two branches that
 * receive a server list, it stores the returned key in Key and the list in GroupServers. Outcome
 * text goes to LastStatus or LastError for callers to read afterwards. A "Registration" value in
 * console.ini is written as "0" on every call and as "1" when the service reports successful
 * registration. Key, DeviceTypeVersion and FirmwareVersion must be set before the call, since they
 * are copied into the request.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json.Linq;
using System.IO;
using Crestron.Net.Utils.Http.Bson;
using System.Net.NetworkInformation;


namespace Crestron.Net.Utils.Http.Client.FITC
{
    public class FITCUtil
    {
        /// <summary>
        /// Sent as the request key, and replaced by the key the service returns whenever a response
        /// branch reads one; it starts empty.
        /// </summary>
        private string _devKeyField = string.Empty;
        private string _DeviceTypeVersion = string.Empty;
        private string _FirmwareVersion = string.Empty;
        /// <summary>
        /// Filled only as a side effect of GetFormatedMacAddress, so it stays null until a request
        /// has been built.
        /// </summary>
        private byte[] _MacBytes;
        /// <summary>
        /// Written only by the fallback branch of GetFitcDetails for unrecognised statuses; the
        /// other branches build their text in a local variable named lastError instead.
        /// </summary>
        private string _LastError = string.Empty;
        private string _LastStatus = string.Empty;
        private string _url = string.Empty;
        /// <summary>
        /// Replaced as a whole by the response list; it is not merged with earlier results.
        /// </summary>
        private List<GroupServer> groupField = new List<GroupServer>();
        private string _path = String.Empty;
        public string Key { get { return _devKeyField; } set { _devKeyField = value; } }
        public string URL { get { return _url; } set { _url = value; } }
        public string DeviceTypeVersion { get { return _DeviceTypeVersion; } set { _DeviceTypeVersion = value; } }
        public string FirmwareVersion { get { return _FirmwareVersion; } set { _FirmwareVersion = value; } }
        public List<GroupServer> GroupServers { get { return groupField; } set { groupField = value; } }
        public byte[] MacBytes { get { return _MacBytes; } set { _MacBytes = value; } }
        public string LastError { get { return (_LastError); } set { _LastError = value; } }
        public string LastStatus { get { return (_LastStatus); } set { _LastStatus = value; } }

        //
        // Code to retrieve the MAC Address on windows and 
        // format it into the standard #.#.#.#.#.#
        //
        private string GetFormatedMacAddress(bool logStatus = true)
        {
            // Returns an empty string when no Ethernet adapter with a qualifying IPv4 address has
            // a physical address of at least 12 hex characters.
            string strRet = string.Empty;
            // An adapter's Speed must exceed this value. It is never raised during the walk, so
            // the first adapter that passes the other checks is the one returned.
            long iLastSpeed = -1;

            NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();

            //
            //Walk the network interfaces requesting the speed.
            //
            foreach(NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                //
                // only look at items of type Ethernet
                //
                if(adapter.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                {
                    // An adapter with several IPv4 addresses is examined once per address.
                    foreach(UnicastIPAddressInformation ip in adapter.GetIPProperties().UnicastAddresses)
                    {
                        //
                        // Make sure the IP Address is proper and not 10.0.0.1
                        //
                        if(ip.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                        {
                            if(ip.Address.ToString().CompareTo("10.0.0.1") != 0)
                            {
                                if(logStatus)
                                {
                                    Console.WriteLine(ip.Address.ToString());
                                }

                                if(logStatus)
                                {
                                    Log("Found MAC Address: " + adapter.GetPhysicalAddress() + " Type: " + adapter.NetworkInterfaceType);
                                }
                                string rawTemp = adapter.GetPhysicalAddress().ToString();
                                System.Net.NetworkInformation.PhysicalAddress physicalTemp = adapter.GetPhysicalAddress();
                                // This assignment comes before the speed and length checks, so
                                // _MacBytes holds the bytes of whichever qualifying adapter was
                                // examined last before the method returned.
                                _MacBytes = physicalTemp.GetAddressBytes();

                                //
                                // If the device has a speed and a full MAC Address
                                // then use its MAC Address
                                //
                                if(adapter.Speed > iLastSpeed && !string.IsNullOrEmpty(rawTemp) && rawTemp.Length >= 12)
                                {
                                    // num counts the characters written since the last dot, and a
                                    // dot goes in every second character. For example, raw
                                    // "001122AABBCC" becomes "00.11.22.AA.BB.CC"; an odd-length
                                    // string would leave one character in the last group.
                                    int num = 0;

                                    for(int i = 0; i < rawTemp.Length; i++)
                                    {
                                        if(num == 2)
                                        {
                                            strRet += ".";
                                            num = 0;
                                        }
                                        strRet += rawTemp[i];
                                        num++;
                                    }

                                    // The first adapter that passes every check ends the search,
                                    // so adapters listed later are never examined.
                                    return strRet;
                                }
                            }
                        }
                    }
                }
            }

            return strRet;
        }

        //
        // Code to retrieve the boot time of a device and format it
        // into YYYY-MM-DDThh:mm:ss
        //
        public string UptimeFormatedString()
        {
            // Queries WMI, so the call depends on System.Management and the Win32_OperatingSystem
            // class. The Primary='true' filter limits the result to the primary operating system
            // instance.
            System.Management.SelectQuery q =
                      new System.Management.SelectQuery(
                          "SELECT LastBootUpTime FROM  Win32_OperatingSystem WHERE Primary='true'");

            System.Management.ManagementObjectSearcher searcher =
                      new System.Management.ManagementObjectSearcher(q);
            // Only the first row is used, and no row gives an empty string. The WMI datetime is
            // converted to UTC and then formatted with a trailing Z.
            foreach(System.Management.ManagementObject result in searcher.Get())
            {
                DateTime UpTime = System.Management.ManagementDateTimeConverter.ToDateTime(result.Properties["LastBootUpTime"].Value.ToString());
                return (UpTime.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ssZ"));
            }
            return ("");
        }

        /// <summary>
        /// All trace output of this class goes through here, and callers decide with logStatus
        /// whether to call it.
        /// </summary>
        protected void Log(string msg)
        {
            DbgTrace.TraceAlways(msg);
        }

        //
        // The core business logic that converts the BSON formatted data
        // into a FITC Data Structure
        //
        public bool GetFitcDetails(string url, bool logStatus = true)
        {
            // Stays false unless a branch receives a non-empty server list; every other outcome
            // returns false.
            bool bOK = false;


            // Create a new register request
            DeviceRequest devReq = new DeviceRequest();

            // Boot and ID are computed on each call, so WMI and the network interfaces are queried
            // every time a request is built.
            devReq.HostName = System.Environment.MachineName;
            devReq.SchemaVersion = 21;
            devReq.RequestType = RequestTypeEnum.Registration;
            devReq.Did = DeviceTypeVersion;
            devReq.Build = "00:00:00";
            devReq.Ver = FirmwareVersion;
            devReq.Cls = DeviceClassEnum.TouchScreenRL;
            devReq.Vid = VendorIdEnum.Crestron;
            devReq.Boot = UptimeFormatedString();
            devReq.ID = GetFormatedMacAddress(logStatus);
            devReq.Key = Key;

            string httpStatus = string.Empty;
            string lastError = string.Empty;


            // Passed by ref, so the HTTP client can fill the stream or replace the reference.
            MemoryStream respStream = new MemoryStream();


            BsonHttpClient httpClient = new BsonHttpClient();

            // The request is serialized to BSON and posted. The returned status text is only
            // logged and stored; it is not tested before the response is read.
            httpStatus = httpClient.HttpBsonStream(url, BSonUtil.bsonSerialize<DeviceRequest>(devReq), ref respStream, true, "POST", logStatus);
            lastError = "HTTP BSon Call to URL=" + url;
            lastError = lastError + " Status = " + httpStatus;

            if(logStatus)
            {
                Log(lastError);
            }
            // LastStatus takes the HTTP call text whatever the outcome, and only the
            // successful-registration branch overwrites it later.
            LastStatus = lastError;
            lastError = "";

            //
            // Reset the registration count to 0 on every call.
            //
            SetFITCString("Registration", "0");

            // The stream was created above, so this check only skips reading when the HTTP call
            // set the reference to null. The body is then deserialized as a DeviceResponse21.
            if(respStream != null)
            {
                DeviceResponse21 bsonResp = new DeviceResponse21();
                BSonUtil.bsonDeserialize<DeviceResponse21>(respStream, out bsonResp);

                // A failed status only logs the status and message, and leaves Key and
                // GroupServers unchanged.
                if(bsonResp.Status == DeviceResponseStatusEnum.Failed)
                {
                    lastError = lastError + "DeviceResponse MSG Status =[" + bsonResp.Status;
                    lastError = lastError + " ";
                    lastError = lastError + "] Msg =[" + bsonResp.Message;
                    lastError = lastError + "]";

                    if(logStatus)
                    {
                        Log(lastError);
                    }
                    lastError = "";
                }
                else if(bsonResp.Status == DeviceResponseStatusEnum.WaitingForAuthentication)
                {
                    // Waiting for authentication means the reply carries a key. The request is
                    // sent again with that key, and the second reply supplies the key and server
                    // list that are kept.
                    devReq.Key = Key;

                    lastError = lastError + "DeviceResponse MSG  Status = " + bsonResp.Status;
                    lastError = lastError + "    ";
                    lastError = lastError + "MsgId =[" + bsonResp.MsgId.ToString();
                    lastError = lastError + "] Message =[" + bsonResp.Message.ToString();
                    // The returned key goes into both Key and the request so that the resend below
                    // carries it; the log text shows asterisks in its place.
                    devReq.Key = Key = bsonResp.Key.ToString();
                    lastError = lastError + "] Key =[****";
                    lastError = lastError + "] Group Count =[" + bsonResp.GroupServers.Count.ToString() + "]";

                    if(logStatus)
                    {
                        Log(lastError);
                    }
                    lastError = "";
                    MemoryStream respStreamRegEntry = new MemoryStream();

                    httpClient = new BsonHttpClient();
                    // The second reply is read through the same respStream reference. The Log call
                    // that follows runs whatever logStatus is.
                    httpStatus = httpClient.HttpBsonStream(url, BSonUtil.bsonSerialize<DeviceRequest>(devReq), ref respStream, true, "POST", true);
                    lastError = "HTTP BSon Call to URL=" + url;
                    lastError = lastError + " Status = " + httpStatus;
                    Log(lastError);

                    DeviceResponse21 bsonRegEntryResp = new DeviceResponse21();
                    BSonUtil.bsonDeserialize<DeviceResponse21>(respStream, out bsonRegEntryResp);

                    lastError = lastError + " ";
                    lastError = lastError + "Status =[" + bsonRegEntryResp.Status;
                    lastError = lastError + "] MsgId =[" + bsonRegEntryResp.MsgId.ToString();
                    lastError = lastError + "] Message =[" + bsonRegEntryResp.Message.ToString();
                    // Key is replaced again, this time with the key from the second reply.
                    Key = bsonRegEntryResp.Key.ToString();
                    lastError = lastError + "] Key =[****";
                    lastError = lastError + "] Group Count=[" + bsonResp.GroupServers.Count.ToString();
                    lastError = lastError + "]";

                    if(logStatus)
                    {
                        Log(lastError);
                    }

                    lastError = "";

                    // GroupServers is assigned before the count check, so an empty list still
                    // replaces any earlier list even though the method then returns false.
                    GroupServers = bsonRegEntryResp.GroupServers;

                    if(bsonRegEntryResp.GroupServers.Count < 1)
                    {
                        return (false);
                    }
                    else
                    {
                        //
                        // Walk the list of Returned Content Manager Group Servers and then
                        // report them for debugging purposes
                        //
                        if(bsonRegEntryResp.GroupServers.Count > 0)
                        {
                            // Each server is logged as one line holding its index, host, port and
                            // secure setting, and the text is reset after each line.
                            for(int i = 0; i < bsonRegEntryResp.GroupServers.Count; i++)
                            {
                                lastError = lastError + "Group Server " + i;
                                lastError = lastError + " ";
                                string lHoIst = bsonRegEntryResp.GroupServers[i].Host;
                                lastError = lastError + "Host = " + lHoIst;
                                lastError = lastError + " ";
                                uint lSWidth = bsonRegEntryResp.GroupServers[i].Port;
                                lastError = lastError + "Port = " + lSWidth;
                                lastError = lastError + " ";
                                CLOUD_FITC_SCEURE lSecure = bsonRegEntryResp.GroupServers[i].Secure;
                                lastError = lastError + "Secure = " + lSecure;

                                //
                                // Log the Status to the trace window...
                                //
                                if(logStatus)
                                {
                                    Log(lastError);
                                }
                                lastError = "";
                            }
                            bOK = true;
                        }
                    }
                }

                else if(bsonResp.Status == DeviceResponseStatusEnum.RegistrationFITC)
                {
                    // This status carries the key and server list in the first reply, so no second
                    // request is made; otherwise the steps match the branch above.
                    lastError = lastError ?? "";

                    lastError = lastError + "Status =[" + bsonResp.Status;
                    lastError = lastError + "] MsgId =[" + bsonResp.MsgId.ToString();
                    lastError = lastError + "] Message =[" + bsonResp.Message.ToString();
                    Key = bsonResp.Key.ToString();
                    lastError = lastError + "] Key =[****";
                    lastError = lastError + "] Group Count=[" + bsonResp.GroupServers.Count.ToString();
                    lastError = lastError + "]";

                    if(logStatus)
                    {
                        Log(lastError);
                    }

                    lastError = "";

                    GroupServers = bsonResp.GroupServers;

                    if(bsonResp.GroupServers.Count < 1)
                    {
                        return (false);
                    }
                    else
                    {
                        //
                        // Walk the list of Returned Content Manager Group Servers and then
                        // report them for debugging purposes
                        //
                        if(bsonResp.GroupServers.Count > 0)
                        {
                            for(int i = 0; i < bsonResp.GroupServers.Count; i++)
                            {
                                lastError = lastError + "Group Server " + i;
                                lastError = lastError + " ";
                                string lHoIst = bsonResp.GroupServers[i].Host;
                                lastError = lastError + "Host = " + lHoIst;
                                lastError = lastError + " ";
                                uint lSWidth = bsonResp.GroupServers[i].Port;
                                lastError = lastError + "Port = " + lSWidth;
                                lastError = lastError + " ";
                                CLOUD_FITC_SCEURE lSecure = bsonResp.GroupServers[i].Secure;
                                lastError = lastError + "Secure = " + lSecure;

                                //
                                // Log the Status to the trace window...
                                //
                                if(logStatus)
                                {
                                    Log(lastError);
                                }
                                lastError = "";
                            }
                            bOK = true;
                        }
                    }
                }
                else if(bsonResp.Status == DeviceResponseStatusEnum.RegistrationSuccessful)
                {
                    //
                    //Set the Registration Counter to 1
                    //
                    SetFITCString("Registration", "1");
                    // The registration flag in console.ini becomes "1" and the status is stored,
                    // yet the result is false. A true result therefore means only that a server
                    // list was received.
                    LastStatus = "FITC Registration Status = " + bsonResp.Status + " Msg = " + bsonResp.Message + " URL =" + url;
                    if(logStatus)
                        Log(LastStatus);
                    bOK = false;

                }
                else
                {
                    // Any other status is stored in the LastError property, unlike the branches
                    // above, which log into a local variable.
                    LastError = "FITC Registration Status = " + bsonResp.Status + " Msg = " + bsonResp.Message + " URL =" + url;
                    if(logStatus)
                        Log(LastError);
                    bOK = false;
                }

            }

            // Failed, empty-list, successful-registration and unrecognised outcomes all reach
            // here, or an earlier return, with false.
            return (bOK);

        }

        //
        // Read the registration URL from the INI file
        // or fall back to the default one
        //
        public string FITCURLString()
        {
            // Uses the folder from the environment variable, or a fixed default folder when the
            // variable is unset. "fitc.ini" is appended with no separator, so the variable's value
            // must end in one.
            string path = string.Empty;
            path = Environment.GetEnvironmentVariable("CRESTRON_SETTINGS");

            if(path == null)
            {
                path = @"D:\SETTINGS\";
            }
            path += "fitc.ini";

            // This default is returned when the INI value is missing or empty.
            string retUrl = "https://api.registration.example/api/Registration";

            string retStr = IniReadValue("FITC", "URL", path);


            if(retStr.Length > 0)
            {
                return retStr;
            }
            else
            {
                return retUrl;
            }

        }

        public string IniReadValue(string Section, string Key, string path)
        {
            // The value is copied into a 255-character buffer, so longer values are cut off. The
            // empty default is returned when the section or key is missing, and an empty result
            // then falls back in the callers.
            StringBuilder temp = new StringBuilder(255);
            Win32.PInvoke.GetPrivateProfileString(Section, Key, "", temp, 255, path);
            return temp.ToString();
        }

        /// <summary>
        /// Reads the Registration value that SetFITCString writes into console.ini ("0" or "1" from
        /// GetFitcDetails). When that value is empty it returns the default URL string.
        /// </summary>
        public string FITCRegistrationString()
        {
            string path = string.Empty;

            path = Environment.GetEnvironmentVariable("CRESTRON_SETTINGS");

            if(path == null)
            {
                path = @"D:\SETTINGS\";
            }
            path += "\\console.ini";

            string retUrl = "https://api.registration.example/api/Registration";

            string retStr = IniReadValue("FITC", "Registration", path);

            //
            // Return the value from the INI File if it exists else return the default for the Processor
            //
            if(retStr.Length > 0)
            {
                return retStr;
            }
            else
            {
                return retUrl;
            }

        }

        /// <summary>
        /// Writes one key into the FITC section of console.ini. The default folder is used when the
        /// environment variable is unset. The Win32 success flag is returned, and GetFitcDetails
        /// ignores it.
        /// </summary>
        public bool SetFITCString(string key, string value)
        {

            string path = string.Empty;
            path = Environment.GetEnvironmentVariable("CRESTRON_SETTINGS");

            if(path == null)
            {
                path = @"d:\settings";
            }
            path += "\\console.ini";

            return IniWriteValue("FITC", key, value, path);
        }

        public bool IniWriteValue(string Section, string Key, string value, string path)
        {
            StringBuilder temp = new StringBuilder(255);
            // WritePrivateProfileString creates the file, the section and the key when they are
            // absent, and returns false when the write fails.
            return (Win32.PInvoke.WritePrivateProfileString(Section, Key, value, path));
        }

    }
}
