/*
 * For the listed models, searches the Crestron program folder tree for VerchkUCPR.exe and runs the
 * first copy found. It then parses the tool's output for the version in brackets after "Version
 * details". The result is null when the model is not listed, the tool is absent, or no non-empty
 * version is found.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;

namespace FlexInfoTool
{
	public static class UcPrTransmitter
	{
		public static JsonUcPrVer UcPrInfo(GlobalVars.UceModelInformation UceModelInfo)
		{
			JsonUcPrVer UcPrVer = null;

			if (UceModelInfo.ModelType == GlobalVars.UcModel.BC ||
			    UceModelInfo.ModelType == GlobalVars.UcModel.SC ||
			    UceModelInfo.ModelType == GlobalVars.UcModel.AS ||
			    UceModelInfo.ModelType == GlobalVars.UcModel.LN ||
			    UceModelInfo.ModelType == GlobalVars.UcModel.DELL)
			{
				var cmdCommand = new CommandProcess();
				var path = Directory.GetFiles("C:\\Progra~1\\Crestron", "VerchkUCPR.exe", SearchOption.AllDirectories);
				var ucpr = string.Empty;
				foreach (var item in path)
				{
					if (item.Contains("VerchkUCPR"))
					{
						ucpr = item;
						break;
					}
				}

				// If nothing was found, ucpr is still empty and File.Exists returns false.
				if (File.Exists(ucpr))
				{
					var sResult = cmdCommand.StartCommandProcess(ucpr);
					// Example: output "Version details = [1.2.3]" captures "1.2.3".
					var sRegExUcPrVer = @"(?:Version\sdetails[\s=]*\[)(?<ver>[\d.]*)";
					var m = Regex.Match(sResult, sRegExUcPrVer);
					if (m.Success)
					{
						UcPrVer = new JsonUcPrVer();
						UcPrVer.Version = m.Groups["ver"].Value;
						// The pattern can match with an empty capture, as in "Version details []",
						// and that case is treated as no result.
						if (UcPrVer.Version != string.Empty)
						{
							UcPrVer.Model = "UC-PR";
						}
						else
						{
							UcPrVer = null;
						}
					}
				}
			}

			return UcPrVer;
		}
	}
}
