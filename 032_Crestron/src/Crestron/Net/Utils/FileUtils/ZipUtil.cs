/*
 * Writes each file found directly in a source folder into a new zip archive at a target path,
 * using Java-style java.io and java.util.zip streams. Each file becomes one entry, named by the
 * text after the last backslash in its path, and subfolders are not read. Failures are written to
 * the trace and never thrown, so the caller gets no sign that an archive came out partial or
 * empty.
 */
using System.Collections.Generic;
using System.IO;
using Crestron.Net.Utils.Win32;
using Crestron.Util;
using java.io;
using java.util.zip;

namespace Crestron.Net.Utils.FileUtils
{
    public class ZipUtil
    {
        /// <summary>
        /// The target file is created or overwritten even when srcDir is null, empty or missing; in
        /// that case the archive has no entries.
        /// </summary>
        public static void ZipFiles(string targetPath, string srcDir)
        {
            FileOutputStream fs = null;
            ZipOutputStream zipFile = null;

            try
            {
                fs = new FileOutputStream(targetPath);
                zipFile = new ZipOutputStream(fs);

                if (!string.IsNullOrEmpty(srcDir) && Directory.Exists(srcDir))
                {
                    string[] files = Directory.GetFiles(srcDir);
                    foreach(string s in files)
                    {
                        // The case-insensitive compare skips the archive itself when it is written
                        // inside srcDir, as long as both paths are spelled the same way.
                        if (string.Compare(s, targetPath, true) != 0)
                        {
                            string file = s;
                            int i = s.LastIndexOf('\\') + 1;
                            string fileName = s.Remove(0, i);
                            
                            ZipEntry entry = new ZipEntry(fileName);
                            // The entry is opened before the file is, and closeEntry in the
                            // finally block runs even when opening the file fails, so an
                            // unreadable file still leaves an empty entry.
                            zipFile.putNextEntry(entry);

                            try
                            {
                                FileInputStream fis = new FileInputStream(file);

                                try
                                {
                                    CopyStream(fis, zipFile);
                                }
                                catch (System.Exception ex)
                                {
                                    DbgTrace.TraceError("Failed to copy input stream to output stream, err={0}", ex.Message.ToString());
                                }
                                finally
                                {
                                    fis.close();
                                }
                            }
                            catch (System.Exception ex)
                            {
                                DbgTrace.TraceError("Failed to create file input stream, err={0}", ex.Message.ToString());
                            }
                            finally
                            {
                                zipFile.closeEntry();
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                DbgTrace.TraceError("Failed to create zip file, err={0}", ex.Message.ToString());
            }
            finally
            {
                // The zip stream is closed first so that it finishes the archive before the
                // underlying file stream is flushed and closed.
                if (zipFile != null)
                {
                    zipFile.flush();
                    zipFile.close();
                }

                if (fs != null )
                {
                    fs.flush();
                    fs.close();
                }
            }

        }

        private static void CopyStream(FileInputStream fis, ZipOutputStream zos)
        {
            // The buffer is sbyte because Java byte arrays are signed. read returns -1 at end of
            // stream, so the loop copies chunks of up to 8192 bytes until it gets a count that
            // isn't positive.
            sbyte[] buffer = new sbyte[8192];
            int bytesRead = 0;

            while ((bytesRead = fis.read(buffer, 0, buffer.Length)) > 0)
            {
                zos.write(buffer, 0, bytesRead);
            }
        }

    }
}
