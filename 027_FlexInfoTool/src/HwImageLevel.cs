/*
 * Returns the registry ImageLevel value for AS and LN models and null for every other model.
 */
namespace FlexInfoTool
{
	public static class HwImageLevel
	{
		public static string ImageLevel(GlobalVars.UceModelInformation UceModelInfo)
		{
			if (UceModelInfo.ModelType == GlobalVars.UcModel.AS || UceModelInfo.ModelType == GlobalVars.UcModel.LN)
			{
				return RegistryInfo.ReadRegistry_CrestronInfo("ImageLevel");
			}

			return null;
		}
	}
}
