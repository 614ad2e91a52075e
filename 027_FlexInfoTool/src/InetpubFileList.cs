/*
 * In Teams app mode, returns the bare file names, without folders, of the .puf files directly in
 * Inetpub\wwwroot on the system drive. Every other mode, and any exception such as a missing
 * folder, returns null rather than an empty list, so callers must check for null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace FlexInfoTool
{
    public static class InetpubFileList
    {
        public static List<string> Get()
        {
            try
            {
                if (GlobalVars.Instance.UceClientAppMode == GlobalVars.UcAppMode.Teams)
                {
                    return Directory.EnumerateFiles(Path.Combine(GlobalVars.SystemDrive, "Inetpub", "wwwroot"), "*.puf")
                                    .Select(puf => new FileInfo(puf).Name)
                                    .ToList();
                }
                else
                {
                    return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
