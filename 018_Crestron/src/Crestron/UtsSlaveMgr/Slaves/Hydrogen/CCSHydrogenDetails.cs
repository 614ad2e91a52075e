/*
 * Collects the identity and version details of this device and stores each one in a
 * HydrogenDetails property. Values come from the registry, from INI files that are found through
 * CRESTRON_* environment variables, from WMI and from the network adapters. Many getters look in
 * the registry first and fall back to an INI file when the registry value is empty. GetDetails
 * calls the getters in a fixed order to fill every property at once.
 */
using Crestron.Net.Utils;
using Microsoft.Win32;
using Net.IOTHUB.Hydrogen;
using Newtonsoft.Json;
using System;
using System.Management;
using System.Net;
using System.Text;
using System.Net.NetworkInformation;
using System.IO;
using Crestron.Net.Utils.Win32;

namespace Crestron.UtsSlaveMgr.Slaves.Hydrogen
{
	public class CCSHydrogenDetails : HydrogenDetails
	{
		/// <summary>
		/// Uses the hydrogen.ini "HUrl" value first. It reads the registry only when that value is
		/// empty.
		/// </summary>
		public override string HydrogenURLString()
		{
			string sLoginUrl = string.Empty;

			sLoginUrl = LocalHydrogenURLString();
			if (sLoginUrl == string.Empty)
			{
				sLoginUrl = RegHydrogenURLString();
			}

			return sLoginUrl;

		}

		/// <summary>
		/// If the read fails, the exception message is stored in URL and returned as if it were the
		/// URL.
		/// </summary>
		public string RegHydrogenURLString()
		{
			string sLoginUrl = string.Empty;
			try
			{
				sLoginUrl = (string)Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Crestron Electronics Inc.\\UTS\\Hydrogen", "Url", "");
			}
			catch (Exception ex)
			{
				sLoginUrl = ex.Message;
			}

			URL = sLoginUrl;
			return sLoginUrl;
		}

		public string LocalHydrogenURLString()
		{
			return GetHydrogenString("HUrl", string.Empty);
		}

		/// <summary>
		/// Builds the ID from the dotted MAC address. For example, "00.10.7f.0a.1b.2c" becomes
		/// "00-10-7f-0a-1b-2c_-1". If no adapter matches, the ID is just "_-1".
		/// </summary>
		public override string GetCID()
		{
			string cid = GetMacAddress();
			cid = cid.Replace(".", "-");
			cid += "_-1";
			Cid = cid;
			return cid;
		}

		public override string GetName()
		{
			return Dns.GetHostName();
		}

		/// <summary>
		/// Uses ImageSettings\devicetype first and falls back to UTS\Hydrogen\ModelType when that
		/// is null or empty. The second GetDeviceTypeRegistry call has no effect, because its
		/// result is thrown away.
		/// </summary>
		public override string GetModel()
		{
			string model = string.Empty;

			model = GetDeviceTypeRegistry();
			if (model == string.Empty || model == null)
			{
				GetDeviceTypeRegistry();
				model = (string)Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Crestron Electronics Inc.\\UTS\\Hydrogen", "ModelType", "");
				Model = model;
			}
			else
			{
				Model = model;
			}
			return model;
		}

		public override string GetManufacturer()
		{
			string manufacturer = "Crestron Electronics";
			Manufacturer = manufacturer;
			return manufacturer;
		}

		public override string GetBuildDate()
		{
			BuildDate = DateTime.UtcNow.ToString();
			return DateTime.UtcNow.ToString();
		}

		/// <summary>
		/// Reads [version] PackageVersion from UpxTaskMgr.ini. The file is in CRESTRON_FIRMWARE, or
		/// in c:\crestron\bin if that variable is unset. The INI is read twice, once for the
		/// property and once for the return value.
		/// </summary>
		public override string GetFirmwareVersion()
		{
			string iniPath = string.Empty;

			iniPath = System.Environment.GetEnvironmentVariable("CRESTRON_FIRMWARE");
			if (iniPath == null)
			{
				iniPath = "c:\\crestron\\bin";
			}
			iniPath += "\\UpxTaskMgr.ini";

			FirmwareVersion = IniReadValue("version", "PackageVersion", iniPath);
			return IniReadValue("version", "PackageVersion", iniPath);
		}

		/// <summary>
		/// Gets the name used to choose the adapter in GetMacAddress. The registry comes first,
		/// then [Ethernet] ExternalAdapter in UpxTaskMgr.ini.
		/// </summary>
		public string GetNetworkInterfacesName()
		{
			string name = GetNetworkInterfacesNameRegistry();
			if (name == string.Empty || name == null)
			{
				string iniPath = string.Empty;

				iniPath = System.Environment.GetEnvironmentVariable("CRESTRON_FIRMWARE");
				if (iniPath == null)
				{
					iniPath = "c:\\crestron\\bin";
				}
				iniPath += "\\UpxTaskMgr.ini";

				return IniReadValue("Ethernet", "ExternalAdapter", iniPath);
			}
			else
			{
				Log("Found NetworkInterfacesName in registry");
				return name;
			}
		}

		public string GetNetworkInterfacesNameRegistry()
		{
			return (string)Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Crestron Electronics Inc.\\ImageSettings\\Ethernet", "ExternalAdapter", "");
		}

		public string GetDeviceTypeRegistry()
		{
			return (string)Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Crestron Electronics Inc.\\ImageSettings", "devicetype", "");
		}

		public override string GetDeviceType()
		{
			string deviceType = string.Empty;

			deviceType = (string)Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Crestron Electronics Inc.\\UTS\\Hydrogen", "DeviceType", "");

			Type = deviceType;
			return deviceType;
		}

		/// <summary>
		/// Returns the MAC of the first Ethernet adapter that has an IPv4 address and whose
		/// description contains the configured name. An empty name matches any description. The MAC
		/// is split into dotted pairs, so "AABBCCDDEEFF" becomes "aa.bb.cc.dd.ee.ff". MacBytes is
		/// set for every candidate adapter, even one later skipped for a short MAC. The method
		/// returns "" when nothing matches.
		/// </summary>
		public override string GetMacAddress()
		{
			string interFaceName = string.Empty;
			interFaceName = GetNetworkInterfacesName();
			string mac = string.Empty;
			NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();
			foreach (NetworkInterface adapter in nics)
			{
				if (adapter.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
				{
					foreach (var add in adapter.GetIPProperties().UnicastAddresses)
					{
						if (add.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork && adapter.Description.IndexOf(interFaceName) >= 0)
						{
							DbgTrace.TraceAlways("Found MAC Address: " + adapter.GetPhysicalAddress() + " Type: " + adapter.NetworkInterfaceType);

							string sMac = adapter.GetPhysicalAddress().ToString();

							System.Net.NetworkInformation.PhysicalAddress address = adapter.GetPhysicalAddress();

							MacBytes = address.GetAddressBytes();

							// MACs shorter than 12 hex characters are skipped, and the search
							// moves on to the next address or adapter.
							if (!string.IsNullOrEmpty(sMac) && sMac.Length >= 12)
							{
								int sCount = 0;
								for (int i = 0; i < sMac.Length; i++)
								{
									// A dot goes in before every third character, so one is placed
									// after each pair.
									if (sCount == 2)
									{
										mac += ".";
										sCount = 0;
									}
									mac += sMac[i];
									sCount++;
								}
								return mac.ToLower();
							}
						}
					}
				}
			}
			return mac.ToLower(); ;
		}

		/// <summary>
		/// Asks WMI for the boot time of the primary operating system and formats the first result
		/// in UTC. It returns "" if the query yields nothing.
		/// </summary>
		public string UptimeFormatedString()
		{

			//Created query
			SelectQuery query = new SelectQuery("SELECT LastBootUpTime FROM  Win32_OperatingSystem WHERE Primary='true'");
			//Created Searcher with query
			ManagementObjectSearcher objMOS = new ManagementObjectSearcher(query);
			//Iterate though Query results
			foreach (ManagementObject WniPART in objMOS.Get())
			{
				//Get boot time
				DateTime bootTime = ManagementDateTimeConverter.ToDateTime(WniPART.Properties["LastBootUpTime"].Value.ToString());
				return bootTime.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ssZ");
			}
			return "";
		}

		public void Log(string msg)
		{
			DbgTrace.TraceAlways(msg);
		}

		/// <summary>
		/// Missing keys give "", because the default is empty. Values longer than the 255-character
		/// buffer are cut short.
		/// </summary>
		public string IniReadValue(string Section, string Key, string path)
		{

			StringBuilder temp = new StringBuilder(255);
			PInvoke.GetPrivateProfileString(Section, Key, "", temp, 255, path);
			return temp.ToString();

		}

		/// <summary>
		/// Fills every property in order. GetCID already calls GetMacAddress, so the adapters are
		/// scanned twice. An exception stops the rest of the list, but properties set before it
		/// stay set.
		/// </summary>
		public void GetDetails()
		{
			try
			{
				Cid = GetCID();
				Name = GetName();
				Model = GetModel();
				Manufacturer = GetManufacturer();
				Type = GetDeviceType();
				MacAddress = GetMacAddress();
				SerialNumber = GetSerialNumber();
				BuildDate = GetBuildDate();
				FirmwareVersion = GetFirmwareVersion();
				URL = HydrogenURLString();

				PUFVersion = ReadPufVersion();
			}
			catch (Exception ex)
			{
				DbgTrace.TraceAlways("Exception In GetDetails err=" + ex.Message);
			}
		}

		/// <summary>
		/// Returns the contents of firmwarehashFile.txt in CRESTRON_USB_UPDATE. It returns "" if
		/// the file is absent or the read fails.
		/// </summary>
		private string ReadPufVersion()
		{
			string version = string.Empty;

			try
			{
				string USBUpdatePath = System.Environment.GetEnvironmentVariable("CRESTRON_USB_UPDATE");
				string pufVersionFile = USBUpdatePath + "\\firmwarehashFile.txt";

				if (File.Exists(pufVersionFile))
				{
					version = System.IO.File.ReadAllText(pufVersionFile);
				}
			}
			catch (Exception ex)
			{
				DbgTrace.TraceAlways("Exception In ReadPufVersion err=" + ex.Message);
			}

			return version;
		}
		/// <summary>
		/// Reads the [Details] key from hydrogen.ini in CRESTRON_SETTINGS, or in the current
		/// directory if that is unset. Both an empty value and an exception lead to defaultString.
		/// </summary>
		public string GetHydrogenString(string key, string defaultString)
		{
			string sString = string.Empty;

			try
			{
				sString = System.Environment.GetEnvironmentVariable("CRESTRON_SETTINGS");
				if (sString == null)
				{
					sString = ".";
				}
				sString += "\\hydrogen.ini";

				string sValue = IniReadValue("Details", key, sString);
				if (sValue.Length > 0)
				{
					return sValue;
				}
			}
			catch (Exception ex)
			{
				DbgTrace.TraceAlways("Exception In GetHydrogenString err=" + ex.Message);
			}
			return defaultString;
		}

		/// <summary>
		/// Uses the second entry of the BIOSVersion array when there is more than one, otherwise
		/// the first. If WMI returns several objects, the last one wins. The result is "Unknown"
		/// when none are returned.
		/// </summary>
		public string GetBIOSVersion()
		{
			string sVersion = "Unknown";

			ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_BIOS");

			foreach (ManagementObject obj in searcher.Get())
			{
				if (((string[])obj["BIOSVersion"]).Length > 1)
				{
					sVersion = ((string[])obj["BIOSVersion"])[1];
				}
				else
				{
					sVersion = ((string[])obj["BIOSVersion"])[0];
				}
			}

			return sVersion;
		}

		/// <summary>
		/// Any "t" in ImageType, in either case, gives "Teams", and so does a missing value.
		/// Anything else gives "Zoom", so "zoom" maps to "Zoom".
		/// </summary>
		public string RegModeImageString()
		{
			string sImageType = string.Empty;

			try
			{
				sImageType = (string)Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Crestron Electronics Inc.\\ImageSettings", "ImageType", "");

				if (string.IsNullOrEmpty(sImageType))
				{
					sImageType = "Teams";
				}

				if (sImageType.IndexOf("T", StringComparison.OrdinalIgnoreCase) > -1)
				{
					sImageType = sImageType = "Teams";
				}
				else
				{
					sImageType = sImageType = "Zoom";
				}

			}
			catch (Exception ex)
			{
				DbgTrace.TraceAlways("Exception on call RegImageString ex=" + ex.Message);
			}
			return sImageType;
		}

		/// <summary>
		/// The serial number is the prefix followed by the TSID from hw.dat. For example, prefix
		/// "AB" and TSID "123" give "AB123".
		/// </summary>
		public override string GetSerialNumber()
		{
			string sn = ReadTSIDValue("HW", "TSID");
			return GetHydrogenTSISPrefix()+sn;

		}

		/// <summary>
		/// Looks in the registry first, then in [hydrogen] tsidPrefix in UpxTaskMgr.ini.
		/// </summary>
		public string GetHydrogenTSISPrefix()
		{
			
			string prefix = GetTsidPrefixRegistry();
			if (prefix == string.Empty || prefix == null)
			{
				string iniPath = string.Empty;

				iniPath = System.Environment.GetEnvironmentVariable("CRESTRON_FIRMWARE");
				if (iniPath == null)
				{
					iniPath = "c:\\crestron\\bin";
				}
				iniPath += "\\UpxTaskMgr.ini";

				return IniReadValue("hydrogen", "tsidPrefix", iniPath);
			}
			return prefix;
		}

		public string GetTsidPrefixRegistry()
		{
			return (string)Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Crestron Electronics Inc.\\ImageSettings", "tsidPrefix", "");
		}

		/// <summary>
		/// Reads from CRESTRON_USER\hwSettings\hw.dat. If that variable is unset, the null path
		/// concatenates to "\hwSettings\hw.dat".
		/// </summary>
		public string ReadTSIDValue(string Section, string Key)
		{
			string UserPath = System.Environment.GetEnvironmentVariable("CRESTRON_USER");
			UserPath += "\\hwSettings\\hw.dat";

			StringBuilder temp = new StringBuilder(255);
			PInvoke.GetPrivateProfileString(Section, Key, "", temp, 255, UserPath);
			return temp.ToString();
		}
	}
}
