// Stands in for the CCS-400.exe installer package that JalsaTor runs silently. It carries a file
// version for the version check and records each run (its switches) in install.log beside itself.
using System;
using System.IO;
using System.Reflection;

[assembly: AssemblyVersion("2.5.0.0")]
[assembly: AssemblyFileVersion("2.5.0.0")]

namespace CCS400Installer
{
    class Program
    {
        static int Main(string[] args)
        {
            string dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            File.AppendAllText(Path.Combine(dir, "install.log"), "install " + string.Join(" ", args) + Environment.NewLine);
            Console.WriteLine("CCS-400 installed");
            return 0;
        }
    }
}
