/*
 * Builds a zip archive at targetPath from the files directly inside srcDir, using the Java stream
 * classes for both reading and compressing. ZipFiles walks the directory, names each entry after
 * the file's last path segment, and hands each file to CopyStream for the byte copy. Errors are
 * reported through CnuDbg.TraceAlways rather than thrown. Because putNextEntry runs before the
 * file is opened and closeEntry runs in a finally block, a file that fails still leaves an entry
 * in the archive, and the loop goes on.
 */
using System;
using System.Collections.Generic;
using java.io;
using java.util.zip;
using Crestron.Net.Utils.DebugHelper;
using System.Diagnostics;

namespace Crestron.Net.Utils.FileUtils
{
  public class ZipUtil
  {
    /**
     * target path             - where the zip file will be created                --->newfile.zip
     * targetDirname           - the directory to store targeted files            --->e:\testdir                     
     */
    public static void ZipFiles(string targetPath, string srcDir)
    {
      FileOutputStream fos = null;
      ZipOutputStream  zos = null;

      try
      {
        fos = new FileOutputStream(targetPath);
        zos = new ZipOutputStream(fos);

        // If the source directory is null, empty or missing, the target file is still created but
        // no entries are added. GetFiles does not descend into subdirectories.
        if (!string.IsNullOrEmpty(srcDir) && System.IO.Directory.Exists(srcDir))
        {
            string[] filenames = System.IO.Directory.GetFiles(srcDir);
            foreach (string srcFilename in filenames)
            {
               // The comparison ignores case, so the archive skips itself only when targetPath is
               // spelled the same way GetFiles reports it.
               if(String.Compare(srcFilename,targetPath,true) != 0)//Exclude itself
               {
                    string sourceFile = srcFilename;
                    // For e:\testdir\a.txt, the last backslash gives the entry name a.txt. With no
                    // backslash, LastIndexOf returns -1, so nPos is 0 and the whole name is kept.
                    int nPos = srcFilename.LastIndexOf('\\')+1;
                    string trimFile = srcFilename.Remove(0, nPos);
                    ZipEntry entry = new ZipEntry(trimFile);
                    zos.putNextEntry(entry);

                    try
                    {
                      FileInputStream fileInputStream = new FileInputStream(sourceFile);
                      try
                      {
                        CopyStream(fileInputStream, zos);
                      }
                      catch (Exception exIO)
                      {
                        CnuDbg.TraceAlways(TraceEventType.Error,
                          "Failed to copy input stream to output stream, err={0}", exIO.Message.ToString());
                      }
                      finally
                      {
                        fileInputStream.close();
                      }
                    }
                    catch (Exception exFileInput)
                    {
                      CnuDbg.TraceAlways(TraceEventType.Error,
                          "Failed to create file input stream, err={0}", exFileInput.Message.ToString());
                    }
                    finally
                    {
                        zos.closeEntry();
                    }
               }
            }
        }
      }
      catch (Exception ex)
      {
        CnuDbg.TraceAlways(TraceEventType.Error, "Failed to create zip file, err={0}", ex.Message.ToString());
      }
      finally
      {
        if (zos != null)
        {
          zos.flush();
          zos.close();
        }

        if (fos != null)
        {
          fos.flush();
          fos.close();
        }
      }
    }

    private static void CopyStream(java.io.FileInputStream fis, java.util.zip.ZipOutputStream zos)
    {
      // Java streams read and write signed bytes, hence sbyte. read returns -1 at end of stream,
      // which ends the loop.
      sbyte[] buffer = new sbyte[8192];
      int c = 0;

      while ((c = fis.read(buffer,0,buffer.Length)) > 0)
        zos.write(buffer,0,c);
    }
  }
}
