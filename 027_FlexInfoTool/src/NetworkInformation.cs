/*
 * Builds a list of IP-enabled network adapters in one of two ways. Locally it runs a WMI query; on
 * a remote host it runs Get-WmiObject through PowerShell with the given credentials. Both paths
 * map the same fields. For address, mask and gateway, only the first array entry is kept, and a
 * missing array becomes null.
 */
using System.Collections.Generic;
using System.Management;

namespace FlexInfoTool
{
	public static class NetworkInformation
	{
		public static List<JsonNetworkAdapterInfo> NetworkAdapterInfo()
		{
			var searcher = new ManagementObjectSearcher(
				"SELECT * FROM Win32_NetworkAdapterConfiguration WHERE IPEnabled = 'TRUE'");
			var NetworkAdapterInfoList = new List<JsonNetworkAdapterInfo>();

			foreach (var queryObj in searcher.Get())
			{
				// Description, DHCPEnabled and MACAddress are converted to strings directly.
				// IPAddress, IPSubnet and DefaultIPGateway are arrays, so an adapter with several
				// addresses reports only the one WMI lists first.
				NetworkAdapterInfoList.Add(new JsonNetworkAdapterInfo()
				{
					Description = queryObj.GetPropertyValue("Description").ToString(),
					DHCPEnabled = queryObj.GetPropertyValue("DHCPEnabled").ToString(),
					IPAddress = queryObj.GetPropertyValue("IPAddress") == null ? null : ((string[]) queryObj.GetPropertyValue("IPAddress"))[0],
					IPMask = queryObj.GetPropertyValue("IPSubnet") == null ? null : ((string[]) queryObj.GetPropertyValue("IPSubnet"))[0],
					DefaultRouter = queryObj.GetPropertyValue("DefaultIPGateway") == null ? null : ((string[]) queryObj.GetPropertyValue("DefaultIPGateway"))[0],
					MacAddress = queryObj.GetPropertyValue("MACAddress").ToString()
				});
			}

			return NetworkAdapterInfoList;
		}

		public static List<JsonNetworkAdapterInfo> NetworkAdapterInfo(string Hostname, string Username, string Password)
		{
			var executor = new PowerShellExecutor();

			// Here the IPEnabled filter is applied by Where-Object rather than by a WQL WHERE
			// clause.
			var psCommand = "Get-WmiObject Win32_NetworkAdapterConfiguration -ErrorAction SilentlyContinue | Where-Object { $_.IPEnabled -eq 'TRUE' }";
			var psResult = executor.GetPSResults(Hostname, psCommand, PowerShellExecutor.SetCredential(Username, Password), true);
			var NetworkAdapterInfoList = new List<JsonNetworkAdapterInfo>();

			foreach (var psObject in psResult)
			{
				// The array properties arrive as objects of no fixed static type, so dynamic
				// indexing is used to take element zero.
				NetworkAdapterInfoList.Add(new JsonNetworkAdapterInfo()
				{
					Description = psObject.Properties["Description"].Value.ToString(),
					DHCPEnabled = psObject.Properties["DHCPEnabled"].Value.ToString(),
					IPAddress = psObject.Properties["IPAddress"].Value != null ? ((dynamic) psObject.Properties["IPAddress"].Value)[0] : null,
					IPMask = psObject.Properties["IPSubnet"].Value != null ? ((dynamic) psObject.Properties["IPSubnet"].Value)[0] : null,
					DefaultRouter = psObject.Properties["DefaultIPGateway"].Value != null ? ((dynamic) psObject.Properties["DefaultIPGateway"].Value)[0] : null,
					MacAddress = psObject.Properties["MACAddress"].Value.ToString()
				});
			}


			return NetworkAdapterInfoList;
		}
	}
}
