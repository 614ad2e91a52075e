/*
 * Reads the version string from the registry and returns it either raw or parsed as a Version.
 */
using System;

namespace FlexInfoTool
{
	public class CrestronAppVersions
	{
		public static string CcsVersion()
		{
			var sCcsVerResult = RegistryInfo.ReadRegistry_UceVersion();
			return sCcsVerResult;
		}

		public static Version AppVersion()
		{
			return new Version(CcsVersion());
		}
	}
}
