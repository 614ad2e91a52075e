using Microsoft.Win32;
using System.Runtime.InteropServices;
namespace CheckWMISupport
{
    class Program
    {
        #region 检测WMI支持
        [DllImport("IsWMISupported.dll")]
        public static extern bool IsWMISupported();
        #endregion

        static void Main(string[] args)
        {
            // The DLL loads on this first call; if absent, DllNotFoundException is thrown.
            bool result = IsWMISupported();
            System.Console.WriteLine("IsWMISupported {0}", result);
        }
    }
}
