/*
 * Reads string values from one INI file through the Win32 GetPrivateProfileString call, using the
 * file path given to the constructor.
 */
#region

using System.Runtime.InteropServices;
using System.Text;

#endregion

namespace UtsWebUpgrader.Utils
{
    internal class IniReader
    {
        public string path;

        [DllImport("kernel32", EntryPoint = "GetPrivateProfileString")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        public IniReader(string INIPath)
        {
            path = INIPath;
        }

        public string IniReadValue(string Section, string Key)
        {
            // Capacity and size limit are both 255 characters, so longer values come back cut
            // short; a missing key or file yields the empty default.
            StringBuilder sbValue = new StringBuilder(255);
            GetPrivateProfileString(Section, Key, "", sbValue, 255, path);
            return sbValue.ToString();
        }
    }
}
