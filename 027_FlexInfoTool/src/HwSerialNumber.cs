/*
 * Builds the device serial number according to the model type. Two model pairs derive it from the
 * TSID in a hardware .dat file, and every other model reads it from the registry through
 * RegistryInfo.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using static FlexInfoTool.GlobalVars;
using static StringSearchOptions.StringExtensions;

namespace FlexInfoTool
{
    public static class HwSerialNumber
    {
        static char[] SerialStart = " ABCDEFGHIJKLMNOPQRSTUVWXYZ*?!$".ToCharArray();

        public static string SerialNumber(UceModelInformation UceModelInfo)
        {
            switch (UceModelInfo.ModelType)
            {
                case UcModel.Flex960:
                case UcModel.Flex960C:
                    // Prefixes the TSID with the model's TsidPrefix; if no TSID is found,
                    // concatenating null returns the prefix alone.
                    return UceModelInfo.TsidPrefix + GetSerialNumber();
                case UcModel.Flex70:
                case UcModel.Flex70C:
                    // Hands the raw TSID, which may be null, to GetSerialFromTSID.
                    return MiveLor.Helpers.AutoDiscover.DiscoveredDevice.GetSerialFromTSID(GetSerialNumber());
                case UcModel.X70:
                case UcModel.X80:
                default:
                    return RegistryInfo.ReadRegistry_CrestronInfo("SerialNumber");
            }
        }

        private static string GetSerialNumber()
        {
            // Takes the first HW*.dat file found under Program Files and its subfolders. It
            // returns the word characters after the first 'TSID' followed by optional spaces or
            // '='; e.g. 'TSID=1A2B3C' gives '1A2B3C'. It returns null if there is no file or no
            // line matches.
            string[] arrFiles = Directory.GetFiles("C:\\Progra~1\\Crestron\\", "HW*.dat", SearchOption.AllDirectories);
            string strPattern = string.Empty;
            string serial = null;
            foreach (string file in arrFiles)
            {
                if (file.Contains("HW", StringComparison.OrdinalIgnoreCase))
                {
                    strPattern = file;
                    break;
                }
            }
            if (File.Exists(strPattern))
            {
                string[] lines = File.ReadAllLines(strPattern);
                string pattern = "(?:TSID[\\s=]*)(?<tsid>[\\w]*)";
                foreach (string line in lines)
                {
                    Match match = Regex.Match(line, pattern);
                    if (match.Success)
                    {
                        serial = match.Groups["tsid"].Value;
                        return serial;
                    }
                }
            }
            return serial;
        }
    }
}
