/*
 * Chooses the metadata folder name: "tenant\room" for Teams, the serial number (empty when null)
 * for Zoom, and an empty string for any other mode. For example, tenant "example.com" and room
 * "room1" give "example.com\room1".
 */
using System.IO;
using System.Runtime.Serialization.Json;
using FileAttributes = System.IO.FileAttributes;

namespace FlexInfoTool
{
	public class RepositoryMetaData
	{
		public static string MetaDataFolder()
		{
			var Gv = GlobalVars.Instance;
			var folderName = string.Empty;

			if (Gv.UceClientAppMode == GlobalVars.UcAppMode.Teams)
			{
				folderName = Gv.UceTenantName + "\\" + Gv.UceRoomName;
			}
			else if (Gv.UceClientAppMode == GlobalVars.UcAppMode.Zoom)
			{
				folderName = Gv.UceSerialNo ?? "";
			}

			return folderName;
		}
	}
}
