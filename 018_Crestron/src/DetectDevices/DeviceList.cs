/*
 * Finds cameras with a WMI query for Plug and Play entities of class Camera or Image. Each result
 * becomes a Device record, and the latest set is kept in a shared static list. UpdateDeviceList
 * replaces that list with a fresh query result. GetDeviceList returns whatever the last update
 * stored and does not query. IsHuddlyBaseConnected works on its own and checks network adapter
 * descriptions instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Windows.Forms;
using System.Net.NetworkInformation;

namespace DetectDevices
{
	public class Device
	{
		public string caption { get; set; }
		public string name { get; set; }
		public string status { get; set; }
		public Device()
		{
		}
	}

	public static class DeviceList
	{
		/// <summary>
		/// Shared by every caller and empty until UpdateDeviceList runs.
		/// </summary>
		public static List<Device> m_devList = new List<Device>();

		public static List<Device> GetDeviceList()
		{
			return m_devList;
		}

		public static List<Device> UpdateDeviceList()
		{
			// Clear empties the old list object, so a caller still holding it from GetDeviceList
			// sees it become empty before the field points at the new list.
			m_devList.Clear();
			m_devList = GetAllConnectedCameras();
			return m_devList;
		}

		public static List<Device> GetAllConnectedCameras()
		{
            List<Device> devList = new List<Device>();

            using (var searcher = new ManagementObjectSearcher(@"SELECT * FROM Win32_PnPEntity WHERE (PNPClass = 'Camera' OR PNPClass = 'Image')"))
			{
				foreach (var device in searcher.Get())
				{
					Device dev = new Device();
					dev.caption = device["Caption"].ToString();
					foreach (PropertyData prop in device.Properties)
					{
						// Only a Status property produces a record, so a device without one is not
						// added, and name always becomes the text "Status".
						if (prop?.Name == "Status")
						{
							dev.name = prop?.Name.ToString();
							dev.status = prop?.Value?.ToString();

							// Both branches add the device; a status other than OK only changes
							// the trace text.
							if (dev.status == "OK")
							{
								Crestron.Net.Utils.DbgTrace.TraceAlways("[DetectDevices] Detected Caption:{0} Name:{1} Status:{2}", dev.caption, prop?.Name.ToString(), prop?.Value.ToString());
								devList.Add(dev);
							}
							else
							{
								Crestron.Net.Utils.DbgTrace.TraceAlways("[DetectDevices] ERROR satus, Detected Caption:{0} Name:{1} Status:{2}", dev.caption, prop?.Name.ToString(), prop?.Value?.ToString());
								devList.Add(dev);
							}
						}
					}
				}
			}
			return devList;
		}

		/// <summary>
		/// Returns true at the first adapter whose description contains the adapter text, and false
		/// when none does.
		/// </summary>
		public static bool IsHuddlyBaseConnected()
		{
			bool bConnected = false;
			foreach (var device in NetworkInterface.GetAllNetworkInterfaces())
			{
				if (device.Description.Contains("Huddly USB to PoE Adapter"))
				{
					bConnected = true;
					break;
				}
			}

			if (bConnected == false)
			{
				return false;
			}

			return true;
		}
	}
}
