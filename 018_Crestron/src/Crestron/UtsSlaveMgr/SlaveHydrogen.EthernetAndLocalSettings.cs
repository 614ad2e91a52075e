/*
 * Applies partial network-setting updates to the device model held in m_HDevice and echoes each
 * applied field to listeners as a serial or digital join event. It also holds the registry,
 * INI-file and process helpers the class relies on. EthernetChange pairs incoming adapters with
 * stored ones by list position and uses the incoming DHCP flag to choose between the dynamic and
 * static field sets. Most registry readers query an ImageSettings key under the local machine hive
 * and fall back to fixed defaults. The INI helpers wrap the Win32 private-profile calls over files
 * whose folders come from environment variables. Mode switching and firmware-update requests end
 * by raising join events after one-second pauses, and Restart runs the system shutdown command.
 */
using Crestron.Component.Models;
using Crestron.Component.Models.Model;
using Crestron.Device.Models;
using Crestron.Device.Models.Model;
using Crestron.Net;
using Crestron.Net.Utils;
using Crestron.Net.Utils.Win32;
using Crestron.Utilities;
using log4net;
using log4net.Config;
using log4net.Core;
using log4net.Repository.Hierarchy;
using Microsoft.Win32;
using Net.IOTHUB.Hydrogen;
using Net.IOTHUB.Hydrogen.Enums;
using NLog;
using NLog.Config;
using NLog.Targets;
using nLog = NLog;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using static System.Net.Mime.MediaTypeNames;
using System.Drawing.Printing;
using System.Management;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Threading;
using System.Windows.Forms;

namespace Crestron.UtsSlaveMgr
{
    partial class SlaveHydrogen : SlaveServerBase
    {
        /// <summary>
        /// Merges a partial Ethernet update into m_HDevice. A null incoming value means the field
        /// was not sent and is skipped, and most fields are copied only when they differ, so
        /// unchanged values raise no join events. Each applied field is echoed through
        /// HydrogenDeviceSerial or HydrogenDeviceDigital. Any exception stops processing at that
        /// point and is only logged, and fields already copied stay changed.
        /// </summary>
        protected void EthernetChange(DeviceList changeDevice)
        {

            try
            {
                DbgTrace.TraceAlways("Hydrogen slave receive Ethernet changes request.");
                // Index into m_HDevice.Ethernet.Adapters for the current incoming adapter.
                // Adapters are paired by position, not by MAC address, so the incoming list must
                // follow the stored order. For example, the third incoming entry always updates
                // stored adapter 2, and an incoming list longer than the stored one throws and
                // ends processing.
                int iadapter = 0;

                // A null flag skips the field. A differing true or false value is copied silently,
                // without raising any join.
                if (changeDevice.Ethernet.IsEnabled != null && m_HDevice.Ethernet.IsEnabled != changeDevice.Ethernet.IsEnabled)
                {
                    m_HDevice.Ethernet.IsEnabled = changeDevice.Ethernet.IsEnabled;
                }

                // Auto negotiation, ICMP ping, TCP keep-alive and the encryption flag below follow
                // the same copy-if-sent-and-different rule, with no join events.
                if (changeDevice.Ethernet.AutoNegotiationEnabled != null && m_HDevice.Ethernet.AutoNegotiationEnabled != changeDevice.Ethernet.AutoNegotiationEnabled)
                {
                    m_HDevice.Ethernet.AutoNegotiationEnabled = changeDevice.Ethernet.AutoNegotiationEnabled;
                }

                if (changeDevice.Ethernet.IsIcmpPingEnabled != null && m_HDevice.Ethernet.IsIcmpPingEnabled != changeDevice.Ethernet.IsIcmpPingEnabled)
                {
                    m_HDevice.Ethernet.IsIcmpPingEnabled = changeDevice.Ethernet.IsIcmpPingEnabled;
                }

                if (changeDevice.Ethernet.IsTcpKeepAliveEnabled != null && m_HDevice.Ethernet.IsTcpKeepAliveEnabled != changeDevice.Ethernet.IsTcpKeepAliveEnabled)
                {
                    m_HDevice.Ethernet.IsTcpKeepAliveEnabled = changeDevice.Ethernet.IsTcpKeepAliveEnabled;
                }

                // A host name change raises the hostname serial join and schedules a reboot
                // through DelayReboot. Both steps sit inside the subscriber check, so with no
                // HydrogenDeviceSerial subscriber the name is stored and no reboot is scheduled.
                if (changeDevice.Ethernet.HostName != null && m_HDevice.Ethernet.HostName != changeDevice.Ethernet.HostName)
                {
                    m_HDevice.Ethernet.HostName = changeDevice.Ethernet.HostName;
                    if (HydrogenDeviceSerial != null)
                    {
                        HydrogenDeviceSerial(this,
                          new HydrogenDeviceSerialUpdateEventArgs((int)HydrogenMgr.Joins.serialHostname, m_HDevice.Ethernet.HostName));
                        DelayReboot();
                    }
                }

                // The domain name is copied and echoed the same way, but unlike the host name it
                // does not schedule a reboot.
                if (changeDevice.Ethernet.DomainName != null && m_HDevice.Ethernet.DomainName != changeDevice.Ethernet.DomainName)
                {
                    m_HDevice.Ethernet.DomainName = changeDevice.Ethernet.DomainName;
                    if (HydrogenDeviceSerial != null)
                    {
                        HydrogenDeviceSerial(this,
                          new HydrogenDeviceSerialUpdateEventArgs((int)HydrogenMgr.Joins.serialDomainName, m_HDevice.Ethernet.DomainName));
                    }
                }

                if (changeDevice.Ethernet.EncryptConnection != null && m_HDevice.Ethernet.EncryptConnection != changeDevice.Ethernet.EncryptConnection)
                {
                    m_HDevice.Ethernet.EncryptConnection = changeDevice.Ethernet.EncryptConnection;
                }

                // A null entry in the incoming list still advances iadapter further down, so the
                // adapters after it keep their positions.
                foreach (var chgadapter in changeDevice.Ethernet.Adapters)
                {
                    if (chgadapter != null)
                    {
                        {
                            // Adapters without IPv4 data are skipped entirely, including their MAC
                            // address.
                            if (chgadapter.IPv4 != null)
                            {
                                // The MAC address is copied and raised as a serial join whenever
                                // it is sent and differs.
                                if (chgadapter.MACAddress != null && m_HDevice.Ethernet.Adapters[iadapter].MACAddress != chgadapter.MACAddress)
                                {
                                    m_HDevice.Ethernet.Adapters[iadapter].MACAddress = chgadapter.MACAddress;
                                    HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs((int)HydrogenMgr.Joins.serialMacAddress, chgadapter.MACAddress));
                                }

                                // A null DHCP flag skips all gateway, address and DNS handling for
                                // this adapter, because the branch choice below depends on that
                                // flag.
                                if (chgadapter.IPv4.IsDhcpEnabled != null)
                                {
                                    // When the mode changes, one join is pulsed by setting it to 1
                                    // and then straight back to 0. The DHCP join is pulsed when
                                    // DHCP turns on, and the static-IP join when it turns off.
                                    // Resending the current mode pulses nothing.
                                    if (m_HDevice.Ethernet.Adapters[iadapter].IPv4.IsDhcpEnabled != chgadapter.IPv4.IsDhcpEnabled)
                                    {
                                        m_HDevice.Ethernet.Adapters[iadapter].IPv4.IsDhcpEnabled = chgadapter.IPv4.IsDhcpEnabled;
                                        if (m_HDevice.Ethernet.Adapters[iadapter].IPv4.IsDhcpEnabled == true)
                                        {
                                            if (HydrogenDeviceDigital != null)
                                            {
                                                HydrogenDeviceDigital(this,
                                                    new HydrogenDeviceDigitalgUpdateEventArgs((int)HydrogenMgr.Joins.digitalUseDHCP, 1));
                                                HydrogenDeviceDigital(this,
                                                   new HydrogenDeviceDigitalgUpdateEventArgs((int)HydrogenMgr.Joins.digitalUseDHCP, 0));
                                            }
                                        }
                                        else
                                        {
                                            if (HydrogenDeviceDigital != null)
                                            {
                                                HydrogenDeviceDigital(this,
                                                    new HydrogenDeviceDigitalgUpdateEventArgs((int)HydrogenMgr.Joins.digitalUseStaticIP, 1));
                                                HydrogenDeviceDigital(this,
                                                   new HydrogenDeviceDigitalgUpdateEventArgs((int)HydrogenMgr.Joins.digitalUseStaticIP, 0));
                                            }

                                        }
                                    }

                                    // The incoming flag, not the stored one, decides which fields
                                    // are read. DHCP requests update DefaultGateway, Addresses and
                                    // DnsServers, while static requests update their Static
                                    // counterparts. Both branches report through the same serial
                                    // joins, so listeners see one gateway, address, mask and two
                                    // DNS values whichever mode applies.
                                    if (chgadapter.IPv4.IsDhcpEnabled == true)
                                    {
                                        // The dynamic gateway is copied only when it is sent and
                                        // differs from the stored value.
                                        if (chgadapter.IPv4.DefaultGateway != null && m_HDevice.Ethernet.Adapters[iadapter].IPv4.DefaultGateway != chgadapter.IPv4.DefaultGateway)
                                        {
                                            m_HDevice.Ethernet.Adapters[iadapter].IPv4.DefaultGateway = chgadapter.IPv4.DefaultGateway;
                                            if (HydrogenDeviceSerial != null)
                                            {
                                                HydrogenDeviceSerial(this,
                                                  new HydrogenDeviceSerialUpdateEventArgs((int)HydrogenMgr.Joins.serialDefaultGateway, m_HDevice.Ethernet.Adapters[iadapter].IPv4.DefaultGateway));
                                            }
                                        }

                                        // Only address entry 0 is examined. That entry must exist
                                        // in both lists, otherwise the index throws and the catch
                                        // ends processing.
                                        if (chgadapter.IPv4.Addresses != null)
                                        {
                                            // In this branch the stored value must also be
                                            // non-null before it is replaced, so a stored null
                                            // address is never overwritten here.
                                            if (m_HDevice.Ethernet.Adapters[iadapter].IPv4.Addresses[0].Address != null &&
                                                chgadapter.IPv4.Addresses[0].Address != null && m_HDevice.Ethernet.Adapters[iadapter].IPv4.Addresses[0].Address != chgadapter.IPv4.Addresses[0].Address)
                                            {
                                                m_HDevice.Ethernet.Adapters[iadapter].IPv4.Addresses[0].Address = chgadapter.IPv4.Addresses[0].Address;
                                                if (m_HDevice.Ethernet.Adapters[iadapter].IPv4.Addresses[0].Address == null)
                                                {
                                                    m_HDevice.Ethernet.Adapters[iadapter].IPv4.Addresses[0].Address = string.Empty;
                                                }
                                                if (HydrogenDeviceSerial != null)
                                                {
                                                    HydrogenDeviceSerial(this,
                                                      new HydrogenDeviceSerialUpdateEventArgs((int)HydrogenMgr.Joins.serialIPAddress, m_HDevice.Ethernet.Adapters[iadapter].IPv4.Addresses[0].Address));
                                                }
                                            }

                                            // The subnet mask follows the same rule as the
                                            // address: both sides must be non-null and different.
                                            if (m_HDevice.Ethernet.Adapters[iadapter].IPv4.Addresses[0].SubnetMask != null && chgadapter.IPv4.Addresses[0].SubnetMask != null &&
                                                m_HDevice.Ethernet.Adapters[iadapter].IPv4.Addresses[0].SubnetMask != chgadapter.IPv4.Addresses[0].SubnetMask)
                                            {
                                                m_HDevice.Ethernet.Adapters[iadapter].IPv4.Addresses[0].SubnetMask = chgadapter.IPv4.Addresses[0].SubnetMask;
                                                if (m_HDevice.Ethernet.Adapters[iadapter].IPv4.Addresses[0].SubnetMask == null)
                                                {
                                                    m_HDevice.Ethernet.Adapters[iadapter].IPv4.Addresses[0].SubnetMask = string.Empty;
                                                }
                                                if (HydrogenDeviceSerial != null)
                                                {
                                                    HydrogenDeviceSerial(this,
                                                      new HydrogenDeviceSerialUpdateEventArgs((int)HydrogenMgr.Joins.serialSubnetMask, m_HDevice.Ethernet.Adapters[iadapter].IPv4.Addresses[0].SubnetMask));
                                                }
                                            }
                                        }
                                        //DNS 
                                        if (chgadapter.IPv4.DnsServers != null)
                                        {
                                            // Only the first two DNS entries are read, and they
                                            // map to the DNS server 1 and DNS server 2 joins. Both
                                            // lists need at least two slots or the index throws.
                                            if (m_HDevice.Ethernet.Adapters[iadapter].IPv4.DnsServers[0] != null &&
                                                chgadapter.IPv4.DnsServers[0] != null &&
                                                m_HDevice.Ethernet.Adapters[iadapter].IPv4.DnsServers[0] != chgadapter.IPv4.DnsServers[0])
                                            {
                                                m_HDevice.Ethernet.Adapters[iadapter].IPv4.DnsServers[0] = chgadapter.IPv4.DnsServers[0];
                                                if (m_HDevice.Ethernet.Adapters[iadapter].IPv4.DnsServers[0] == null)
                                                {
                                                    m_HDevice.Ethernet.Adapters[iadapter].IPv4.DnsServers[0] = string.Empty;
                                                }
                                                if (HydrogenDeviceSerial != null)
                                                {
                                                    HydrogenDeviceSerial(this,
                                                      new HydrogenDeviceSerialUpdateEventArgs((int)HydrogenMgr.Joins.serialDnsServer1, m_HDevice.Ethernet.Adapters[iadapter].IPv4.DnsServers[0]));
                                                }
                                            }
                                            // The second DNS entry is checked independently of the
                                            // first, so either one can change on its own.
                                            if (m_HDevice.Ethernet.Adapters[iadapter].IPv4.DnsServers[1] != null &&
                                                chgadapter.IPv4.DnsServers[1] != null &&
                                                m_HDevice.Ethernet.Adapters[iadapter].IPv4.DnsServers[1] != chgadapter.IPv4.DnsServers[1])
                                            {
                                                m_HDevice.Ethernet.Adapters[iadapter].IPv4.DnsServers[1] = chgadapter.IPv4.DnsServers[1];
                                                if (m_HDevice.Ethernet.Adapters[iadapter].IPv4.DnsServers[1] == null)
                                                {
                                                    m_HDevice.Ethernet.Adapters[iadapter].IPv4.DnsServers[1] = string.Empty;
                                                }
                                                if (HydrogenDeviceSerial != null)
                                                {
                                                    HydrogenDeviceSerial(this,
                                                      new HydrogenDeviceSerialUpdateEventArgs((int)HydrogenMgr.Joins.serialDnsServer2, m_HDevice.Ethernet.Adapters[iadapter].IPv4.DnsServers[1]));
                                                }
                                            }
                                        }//dnsservers
                                    }
                                    else
                                    {
                                        //hydrogen join DHCP off
                                        if (chgadapter.IPv4.StaticDefaultGateway != null)
                                        {
                                            // In the static branch any non-null value is copied
                                            // and raised without comparing it to the stored value.
                                            // Resending identical settings therefore raises these
                                            // joins again.
                                            m_HDevice.Ethernet.Adapters[iadapter].IPv4.StaticDefaultGateway = chgadapter.IPv4.StaticDefaultGateway;
                                            if (HydrogenDeviceSerial != null)
                                            {
                                                HydrogenDeviceSerial(this,
                                                  new HydrogenDeviceSerialUpdateEventArgs((int)HydrogenMgr.Joins.serialDefaultGateway, m_HDevice.Ethernet.Adapters[iadapter].IPv4.StaticDefaultGateway));
                                            }
                                        }

                                        //Ip address 
                                        if (chgadapter.IPv4.StaticAddresses != null && chgadapter.IPv4.StaticAddresses[0].Address != null)
                                        {
                                            // The static address and the mask below use entry 0 of
                                            // StaticAddresses and report through the same IP
                                            // address and subnet mask joins as the DHCP branch.
                                            m_HDevice.Ethernet.Adapters[iadapter].IPv4.StaticAddresses[0].Address = chgadapter.IPv4.StaticAddresses[0].Address;
                                            if (HydrogenDeviceSerial != null)
                                            {
                                                HydrogenDeviceSerial(this,
                                                  new HydrogenDeviceSerialUpdateEventArgs((int)HydrogenMgr.Joins.serialIPAddress, m_HDevice.Ethernet.Adapters[iadapter].IPv4.StaticAddresses[0].Address));
                                            }
                                        }

                                        //Subnet mask
                                        if (chgadapter.IPv4.StaticAddresses != null && chgadapter.IPv4.StaticAddresses[0].SubnetMask != null)
                                        {
                                            m_HDevice.Ethernet.Adapters[iadapter].IPv4.StaticAddresses[0].SubnetMask = chgadapter.IPv4.StaticAddresses[0].SubnetMask;
                                            if (HydrogenDeviceSerial != null)
                                            {
                                                HydrogenDeviceSerial(this,
                                                  new HydrogenDeviceSerialUpdateEventArgs((int)HydrogenMgr.Joins.serialSubnetMask, m_HDevice.Ethernet.Adapters[iadapter].IPv4.StaticAddresses[0].SubnetMask));
                                            }
                                        }
                                        //DNS

                                        if (chgadapter.IPv4.StaticDns != null)
                                        {
                                            // Static DNS slots 0 and 1 are handled separately, and
                                            // a null slot leaves the stored entry unchanged.
                                            if (chgadapter.IPv4.StaticDns[0] != null)
                                            {
                                                m_HDevice.Ethernet.Adapters[iadapter].IPv4.StaticDns[0] = chgadapter.IPv4.StaticDns[0];
                                                if (HydrogenDeviceSerial != null)
                                                {
                                                    HydrogenDeviceSerial(this,
                                                      new HydrogenDeviceSerialUpdateEventArgs((int)HydrogenMgr.Joins.serialDnsServer1, m_HDevice.Ethernet.Adapters[iadapter].IPv4.StaticDns[0]));
                                                }
                                            }
                                            if (chgadapter.IPv4.StaticDns[1] != null)
                                            {
                                                m_HDevice.Ethernet.Adapters[iadapter].IPv4.StaticDns[1] = chgadapter.IPv4.StaticDns[1];
                                                if (HydrogenDeviceSerial != null)
                                                {
                                                    HydrogenDeviceSerial(this,
                                                      new HydrogenDeviceSerialUpdateEventArgs((int)HydrogenMgr.Joins.serialDnsServer2, m_HDevice.Ethernet.Adapters[iadapter].IPv4.StaticDns[1]));
                                                }
                                            }
                                        }
                                    }

                                }
                            }
                        }

                    }
                    // Incremented for every incoming entry, whether null or not, so the index
                    // always equals the entry's position in the incoming list.
                    iadapter++;
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged and nothing is rethrown, so the caller cannot tell a
                // partial update from a complete one.
                DbgTrace.TraceAlways("Exception on call EthernetChange ex=" + ex.Message);
            }
            DbgTrace.TraceAlways("Finish processing Hydrogen Ethernet changes.");
        }

        /// <summary>
        /// Returns the tsid prefix from the registry. Only when that value is null or empty does it
        /// fall back to the hydrogen section of UpxTaskMgr.ini in the firmware folder. With no
        /// registry value and no firmware environment variable, the INI file in the built-in
        /// default folder is read, and a missing INI key yields an empty string.
        /// </summary>
        public string GetHydrogenTSISPrefix()
        {
            String strEsationVar = GetTsidPrefixRegistry();

            if ((strEsationVar == String.Empty) || (strEsationVar == null))
            {
                string path = string.Empty;
                // The firmware folder comes from the environment, and the hard-coded folder is
                // used only when the variable is undefined.
                path = Environment.GetEnvironmentVariable("CRESTRON_FIRMWARE");
                if (path == null)
                {
                    path = "c:\\crestron\\bin";
                }
                path = path + "\\UpxTaskMgr.ini";

                return IniReadValue("hydrogen", "tsidPrefix", path);

            }
            else
            {
                return strEsationVar;
            }
        }

        /// <summary>
        /// Registry.GetValue returns the empty default when the value name is absent, but null when
        /// the ImageSettings key itself is missing, so callers may receive either result.
        /// </summary>
        public string GetTsidPrefixRegistry()
        {
            string regroot = string.Empty;



            string value = (string)Microsoft.Win32.Registry.GetValue(
                    @"HKEY_LOCAL_MACHINE\SOFTWARE\Crestron Electronics Inc.\ImageSettings",
                    "tsidPrefix", ""); ;


            return value;
        }
        /// <summary>
        /// Same lookup for ImageLevel, which defaults to Premium when only the value is missing. A
        /// missing key still yields null.
        /// </summary>
        public string GetLicenseLevelRegistry()
        {
            string regroot = string.Empty;

            string value = (string)Microsoft.Win32.Registry.GetValue(
                    @"HKEY_LOCAL_MACHINE\SOFTWARE\Crestron Electronics Inc.\ImageSettings",
                    "ImageLevel", "Premium"); ;

            return value;
        }

        /// <summary>
        /// Reads the serial number from the same key and returns empty when the value is absent.
        /// The string cast throws if the value is stored as a non-string type.
        /// </summary>
        public string GetSerialNumberRegistry()
        {
            string regroot = string.Empty;



            string value = (string)Microsoft.Win32.Registry.GetValue(
                    @"HKEY_LOCAL_MACHINE\SOFTWARE\Crestron Electronics Inc.\ImageSettings",
                    "SerialNumber", ""); ;

            return value;
        }
        /// <summary>
        /// Writes the key under section Details of hydrogen.ini in the settings folder and returns
        /// the Win32 write result. GetHydrogenString reads the same file and section.
        /// </summary>
        public bool SetHydrogenString(string key, string value)
        {
            string path = string.Empty;
            // When the settings variable is unset, the path falls back to the process's current
            // directory, so the file's location then depends on where the process was started.
            path = Environment.GetEnvironmentVariable("CRESTRON_SETTINGS");
            if (path == null)
            {
                path = ".";
            }
            path = path + "\\hydrogen.ini";

            return IniWriteValue("Details", key, value, path);


        }

        /// <summary>
        /// Reads a value written by SetHydrogenString. IniReadValue turns a missing key into an
        /// empty string, so an empty stored value and a missing key both return defaultString. For
        /// example, after SetHydrogenString("MSG", "") a read of MSG returns the default.
        /// </summary>
        public string GetHydrogenString(string key, string defaultString)
        {
            string path = string.Empty;
            path = Environment.GetEnvironmentVariable("CRESTRON_SETTINGS");
            if (path == null)
            {
                path = ".";
            }
            path = path + "\\hydrogen.ini";

            string strindex;
            strindex = IniReadValue("Details", key, path);
            // Any non-empty text, including whitespace, is returned as stored.
            if (strindex.Length > 0)
            {
                return strindex;
            }
            return defaultString;
        }

        /// <summary>
        /// Reads one INI value through GetPrivateProfileString with an empty default, so a missing
        /// file, section or key gives an empty string. The buffer holds 255 characters including
        /// the terminator, so longer values come back truncated.
        /// </summary>
        public string IniReadValue(string Section, string Key, string path)
        {
            StringBuilder sb = new StringBuilder(255);
            PInvoke.GetPrivateProfileString(Section, Key, "", sb, 255, path);

            return sb.ToString();
        }

        /// <summary>
        /// Writes through WritePrivateProfileString, which creates the file, section or key as
        /// needed. The returned boolean is that call's success result.
        /// </summary>
        public bool IniWriteValue(string Section, string Key, string value, string path)
        {
            StringBuilder sb = new StringBuilder(255);
            return PInvoke.WritePrivateProfileString(Section, Key, value, path);
        }

        /// <summary>
        /// Forces a restart after five seconds: -f closes running applications without prompting,
        /// -r restarts, and -t 5 sets the delay.
        /// </summary>
        public static void Restart()
        {
            StartShutDown("-f -r -t 5");

        }

        /// <summary>
        /// Runs shutdown through cmd /C in a hidden window and returns without waiting. A failure
        /// to start the process is logged, but the exit status of shutdown itself is never checked.
        /// </summary>
        private static void StartShutDown(string param)
        {
            try
            {
                ProcessStartInfo psi = new ProcessStartInfo();
                psi.FileName = "cmd";
                psi.WindowStyle = ProcessWindowStyle.Hidden;
                psi.Arguments = "/C shutdown " + param;
                Process.Start(psi);
            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("Exception on call StartShutDown ex=" + ex.Message);
            }

        }

        /// <summary>
        /// Writes into the FITC section of console.ini in the settings folder. Unlike the hydrogen
        /// INI helpers, an unset settings variable falls back to a fixed folder rather than the
        /// current directory.
        /// </summary>
        public bool SetFITCString(string key, string value)
        {
            string path = string.Empty;
            path = Environment.GetEnvironmentVariable("CRESTRON_SETTINGS");
            if (path == null)
            {
                path = @"d:\settings";
            }
            path = path + @"\console.ini";

            return IniWriteValue("FITC", key, value, path);


        }

        /// <summary>
        /// Returns the ImageType value: empty when the value is absent, and null when the key is
        /// missing. An exception, such as a non-string value failing the cast, is logged and leaves
        /// the empty string.
        /// </summary>
        public string RegModeImageString()
        {
            string ret = string.Empty;
            try
            {
                ret = (string)Microsoft.Win32.Registry.GetValue(
                      @"HKEY_LOCAL_MACHINE\SOFTWARE\Crestron Electronics Inc.\ImageSettings",
                      "ImageType", ""); ;

            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("Exception on call RegImageString ex=" + ex.Message);
            }
            return ret;
        }

        /// <summary>
        /// Only a stored 0 returns false. A missing value takes the default 1 and returns true. If
        /// the key is missing, GetValue returns null and the int cast throws, which is caught and
        /// also leaves true. A non-integer value behaves the same way. This reads RigelSettings,
        /// not ImageSettings.
        /// </summary>
        public bool WindowsUpdateEnabledStatus()
        {
            DbgTrace.TraceAlways("Checking WindowsUpdateEnabledStatus value from Registry");
            bool retval = true;
            try
            {
                int ret = (int)Microsoft.Win32.Registry.GetValue(
                        @"HKEY_LOCAL_MACHINE\SOFTWARE\Crestron Electronics Inc.\RigelSettings\",
                        "WindowsUpdateEnabled", 1);

                if (ret == 0)
                {
                    retval = false;
                    DbgTrace.TraceAlways("Checking WindowsUpdateEnabledStatus value = false");
                }
                else
                {
                    DbgTrace.TraceAlways("Checking WindowsUpdateEnabledStatus value = true");
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("Exception on call Get WindowsUpdateEnabledStatus ex=" + ex.Message);
            }
            return retval;
        }

        /// <summary>
        /// Returns ModeVersion, or 1.0.0 when the value is null, empty or unreadable. The initial
        /// assignment covers the exception path: if GetValue or the cast throws, ret is never
        /// reassigned and keeps the default.
        /// </summary>
        public string RegModeVersionString()
        {
            string ret = "1.0.0";
            try
            {
                ret = (string)Microsoft.Win32.Registry.GetValue(
                           @"HKEY_LOCAL_MACHINE\SOFTWARE\Crestron Electronics Inc.\ImageSettings",
                           "ModeVersion", "");
                if (ret == null || ret == string.Empty)
                {
                    ret = "1.0.0";
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("Exception on call RegModeVersionString ex=" + ex.Message);
            }
            return ret;
        }

        /// <summary>
        /// Follows the same pattern as RegModeVersionString for ModeName, with the fixed mode title
        /// as the fallback for null, empty or unreadable values.
        /// </summary>
        public string RegModeNameString()
        {
            string ret = "UcEngineApplicationModes"; // Default Mode Title : For older version
            try
            {
                ret = (string)Microsoft.Win32.Registry.GetValue(
                           @"HKEY_LOCAL_MACHINE\SOFTWARE\Crestron Electronics Inc.\ImageSettings",
                           "ModeName", "");
                if (ret == null || ret == string.Empty)
                {
                    ret = "UcEngineApplicationModes";
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("Exception on call RegModeNameString ex=" + ex.Message);
            }
            return ret;
        }

        /// <summary>
        /// Handles a mode switch request. It reads ImageType from the registry and records the
        /// requested mode in m_HDevice. It starts the reboot sequence only when the installed image
        /// type matches the name paired with that mode, compared ignoring case. A null
        /// ThirdPartyApplications does nothing, and a mode matching neither branch is only logged.
        /// </summary>
        private void ModeSwitchChange(Crestron.Device.Models.Device changeDevice)
        {
            try
            {
                DbgTrace.TraceAlways("Received Mode Switch Status Request from XiO");
                if (changeDevice.ThirdPartyApplications != null)
                {
                    RegistryKey softkey = null;
                    string RegImageType = string.Empty;
                    // OpenSubKey returns null when the key is missing, which leaves RegImageType
                    // empty. An empty type matches neither name, so the mode is stored but no
                    // reboot happens.
                    softkey = Registry.LocalMachine.OpenSubKey("Software\\Crestron Electronics inc.\\ImageSettings\\");
                    if (softkey != null)
                    {
                        RegImageType = softkey.GetValue("ImageType", "") as string;
                    }
                    DbgTrace.TraceAlways(" Mode Type - [" + RegImageType + "]");

                    if (changeDevice.ThirdPartyApplications.Mode == Mode.MicrosoftTeams)
                    {
                        m_HDevice.ThirdPartyApplications.Mode = Mode.MicrosoftTeams;
                        // The reboot sequence clears the MSG value in hydrogen.ini, sends a
                        // maintenance notification, blocks this thread for one second, then raises
                        // the analog reboot join. The two branches raise that join with different
                        // values: 1 here and 0 below.
                        if (String.Compare(RegImageType, "Teams", true) == 0)
                        {
                            SetHydrogenString("MSG", "");
                            _HydrogenMgr.SendNotification(global::Net.IOTHUB.Hydrogen.Enums.NotificationType.Maintenance, "Device is rebooting"); 
                            System.Threading.Thread.Sleep(1000);
                            HydrogenDeviceAnalog(this,
                              new HydrogenDeviceAnalogUpdateEventArgs((int)HydrogenMgr.Joins.analogReboot, 1));
                            DbgTrace.TraceAlways("Received XiO Mode Switch Status to ZoomRoom");
                        }
                    }
                    else if (changeDevice.ThirdPartyApplications.Mode == Mode.SkypeRoom)
                    {
                        // The second mode runs the same sequence but compares the image type
                        // against a different name.
                        m_HDevice.ThirdPartyApplications.Mode = Mode.SkypeRoom;
                        if (String.Compare(RegImageType, "Zoom", true) == 0)
                        {
                            SetHydrogenString("MSG", "");
                            _HydrogenMgr.SendNotification(global::Net.IOTHUB.Hydrogen.Enums.NotificationType.Maintenance, "Device is rebooting");
                            System.Threading.Thread.Sleep(1000);
                            HydrogenDeviceAnalog(this,
                              new HydrogenDeviceAnalogUpdateEventArgs((int)HydrogenMgr.Joins.analogReboot, 0));

                            DbgTrace.TraceAlways("Received XiO Mode Switch Status to SkypeRoom");
                        }
                    }
                    else
                    {
                        DbgTrace.TraceAlways("Received XiO Mode Switch Status not define type");
                    }

                }//End if Mode switch has value

            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Exception in ModeSwitchChange, err={0}", ex.Message);
            }
        }

        /// <summary>
        /// Starts a firmware upgrade. It copies the upgrade script into the update staging folder,
        /// overwriting any earlier copy, then after a one-second pause sets the firmware-version-2
        /// serial join to a fixed marker string. Last, it deletes ManifestFirmware.json from the
        /// USB update folder if that file exists. A failure at any step is logged with the full
        /// exception and skips every later step.
        /// </summary>
        private void SendXioFirmwareUpdateRequest()
        {
            try
            {
                DbgTrace.TraceAlways("[Firmware Upgrade][SendXioFirmwareUpdateRequest]-Sending Xio Firmware Update Request to ConfigServer");
                System.IO.File.Copy(@"C:\Program Files\Crestron\CCS400\bin\xio_upgrade.ps1", @"C:\Program Files\Crestron\CCS400\UPDATEUSBTEMP\xio_upgrade.ps1", true);
                Thread.Sleep(1000);
                // SendXioFirmwareResetUpdateRequest later overwrites this same join to clear the
                // marker.
                HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs((int)HydrogenMgr.Joins.serialFirmwareVersion2, "XiOUpgrade"));

                string ManifestPath = Environment.GetEnvironmentVariable("CRESTRON_USB_UPDATE") + "\\Manifest.json";

                string ManifestFirmware = Environment.GetEnvironmentVariable("CRESTRON_USB_UPDATE");
                ManifestFirmware = ManifestFirmware + "\\ManifestFirmware.json";

                // The file is removed only after the join has been raised, so an exception in the
                // copy leaves it untouched.
                if (File.Exists(ManifestFirmware))
                {
                    DbgTrace.TraceAlways("[Firmware Upgrade][SendXioFirmwareUpdateRequest]-Deleting ManifestFirmware.json");
                    File.Delete(ManifestFirmware);
                }

            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("[Firmware Upgrade]-Exception in SendXioFirmwareUpdateRequest, err={0}", ex.ToString());
            }
        }

        /// <summary>
        /// Overwrites the firmware-version-2 join with a single space, replacing the marker set by
        /// SendXioFirmwareUpdateRequest.
        /// </summary>
        private void SendXioFirmwareResetUpdateRequest()
        {
            HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs((int)HydrogenMgr.Joins.serialFirmwareVersion2, " "));
        }

        /// <summary>
        /// Removes every character that Char.IsLetter accepts, non-Latin letters included, and
        /// keeps digits, dots and all other characters. For example, "v1.2b3" becomes "1.23". A
        /// null input throws.
        /// </summary>
        string StripAlpha(string self)
        {
            return new string(self.Where(c => !Char.IsLetter(c)).ToArray());
        }

    }
}
