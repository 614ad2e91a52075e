/*
 * Main takes a zip path and a destination folder, checks that both exist, empties the destination
 * recursively with clearFolder, then extracts the archive into it. Each step is logged through
 * Logger.WriteToLog.
 */
using System.IO;
using System.IO.Compression;

namespace UnZip
{
    class Program
    {
        /// <summary>
        /// Empties all folders and files under the specified folder
        /// </summary>
        public void clearFolder(string FolderName)
        {
            Logger.WriteToLog("[UNZIP] Delete all folders/files in " + FolderName);
            DirectoryInfo dir = new DirectoryInfo(FolderName);

            foreach (FileInfo fi in dir.GetFiles())
            {
                Logger.WriteToLog("[UNZIP] Delete file:" + fi.FullName);
                fi.Delete();
            }

            // Each subfolder is emptied by recursion before di.Delete(), because deleting a
            // directory without the recursive flag fails when it still has content.
            foreach (DirectoryInfo di in dir.GetDirectories())
            {
                Logger.WriteToLog("[UNZIP] Delete folder:" + di.FullName);
                clearFolder(di.FullName);
                di.Delete();
            }
        } // end method
        
        static void Main(string[] args)
        {
            
            Program p = new Program();
            Logger.WriteToLog("[UNZIP] Starting UnZip.exe");
            // Exactly two arguments are expected: the source archive first, then the destination
            // folder.
            if (2 == args.Length)
            {
                var sourceFile = args[0];
                var destinationFolder = args[1];
                if(!File.Exists(sourceFile))
                {
                    Logger.WriteToLog("[UNZIP] Non-existant source file = " + sourceFile);
                    return;
                } // end if
                
                if(!Directory.Exists(destinationFolder))
                {
                    Logger.WriteToLog("[UNZIP] Non-existant destination folder = " + destinationFolder);
                    return;
                } // end if
                // ExtractToDirectory throws if a file it would write already exists, so the
                // destination is emptied first.
                p.clearFolder(destinationFolder);
                Logger.WriteToLog("[UNZIP] Source = " + sourceFile + " Dest = " + destinationFolder);

                ZipFile.ExtractToDirectory(sourceFile, destinationFolder);
            } // end if
            else
            {
                // Any other count, including zero, logs the count and each argument, then returns.
                Logger.WriteToLog("[UNZIP] Error: Args= " + args.Length);
                for (int i = 0; i < args.Length; i++)
                    Logger.WriteToLog(args[i]);
                return;
            }
            // Exceptions from clearing or extracting are not caught, so they skip this line.
            Logger.WriteToLog("[UNZIP] Terminating UnZip.exe");
        }
    }
}
