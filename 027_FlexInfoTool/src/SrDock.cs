/*
 * Finds the first DockLogs.exe anywhere under the Crestron program folder and starts it through
 * CommandProcess, passing only its path.
 */
using System;
using System.Linq;
using System.IO;

namespace FlexInfoTool
{
    public class SrDock
    {
        private CommandProcess cmdExecute = new CommandProcess();
        public void GetSrDockLogs()
        {
            
            // Directory.GetFiles throws if the Crestron folder does not exist, and nothing here
            // catches it.
            string[] ArrFiles = Directory.GetFiles(@"C:\Progra~1\Crestron", @"DockLogs.exe", SearchOption.AllDirectories);
            string DockLogExe = string.Empty;
            foreach (string _exeFile in ArrFiles)
            {
                if (_exeFile.Contains("DockLogs"))
                {
                    DockLogExe = _exeFile;
                    break;
                }
            }

            // If no file matched, DockLogExe is still an empty string when it is passed here.
            cmdExecute.StartCommandProcess(DockLogExe);
        }
    }
}
