/*
 * Lists each ready drive with its letter, label, format and three sizes, each size formatted as a
 * readable string.
 */
using System.Collections.Generic;
using System.IO;

namespace FlexInfoTool
{
	public class DrivePartitions
	{
		public static List<JsonDrivePartitionInfo> GetDriveInfo()
		{
			List<JsonDrivePartitionInfo> DrivePartitionInfoList = new List<JsonDrivePartitionInfo>();
			var drives = DriveInfo.GetDrives();
			foreach (var drive in drives)
			{
				if (drive.IsReady)
				{
					var disksize = FormatBytes(drive.TotalSize);
					var availableFreeSpace = FormatBytes(drive.AvailableFreeSpace);
					var totalFreeSpace = FormatBytes(drive.TotalFreeSpace);
					// "C:\" becomes "C:".
					var driveLetter = drive.Name.Replace("\\", "");

					DrivePartitionInfoList.Add(new JsonDrivePartitionInfo {Name = driveLetter, VolumeLabel = drive.VolumeLabel, DriveFormat = drive.DriveFormat, TotalSize = disksize, AvailableFreeSize = availableFreeSpace, TotalFreeSize = totalFreeSpace});
				}
			}

			return DrivePartitionInfoList;
		}

		private static string FormatBytes(long bytes)
		{
			string[] suffix = {"B", "KB", "MB", "GB", "TB"};
			double dblSByte = bytes;

			var i = 0;
			// Example: 1,572,864 bytes divides once to 1536 (i = 1), then to 1.5 (i = 2), giving
			// "1.5 MB"; values under 1024 stay in bytes.
			while (i < suffix.Length && bytes >= 1024)
			{
				dblSByte = bytes / 1024.0;
				++i;
				bytes /= 1024;
			}

			return string.Format("{0:0.##} {1}", dblSByte, suffix[i]);
		}
	}
}
