/*
 * In Teams mode, collects every line of the DesktopAPIService trace that contains
 * "MTRPropertyChanged", newest first. The list is kept in the static DeviceList and also returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Windows;

namespace FlexInfoTool
{
	public class ConnectedDevices
	{
		public static List<string> DeviceList = null;

		private static readonly string SourcePath = System.IO.Path.Combine(GlobalVars.SystemDrive, "Users", "Skype", "AppData", "Local", "Packages", "Microsoft.SkypeRoomSystem_8wekyb3d8bbwe");

		public static List<string> GetConnectedDeviceInfo()
		{
			if (GlobalVars.Instance.UceClientAppMode == GlobalVars.UcAppMode.Teams)
			{
				var sFilePath = System.IO.Path.Combine(SourcePath, "LocalState", "Tracing", "DesktopAPIService.txt");
				DeviceList = new List<string>();
				if (System.IO.File.Exists(sFilePath))
				{
					var sLinesReverse = System.IO.File.ReadAllLines(sFilePath).Reverse();
					foreach (var sFileLine in sLinesReverse)
					{
						if (sFileLine.Contains("MTRPropertyChanged"))
						{
							DeviceList.Add(sFileLine);
						}
					}
				}
			}


			// An empty list becomes null, so callers test for null. In other modes, a list left by
			// an earlier call is returned as is.
			if (DeviceList == null || DeviceList.Count == 0)
			{
				DeviceList = null;
			}

			return DeviceList;
		}
	}
}
