/*
 * Backs a WPF window that gathers log files and folders, packs them with a metadata JSON into a
 * temporary zip, and posts that zip as multipart form data to the upload server, then shows the
 * resulting download link. The send button first checks the upload password through GV, then
 * starts ZipAndSend on a background thread. ZipAndSend hashes the zip with MD5 and reuses an
 * earlier upload with the same hash before falling back to FileToUploader. During an upload a
 * timer samples progress once a second for speed and remaining time, and the cancel button trips
 * the shared CancellationTokenSource. GV.UploaderControlsEnabled and GV.UploaderProgress are
 * switched while work runs and restored in ZipAndSend's finally block, and control updates from
 * worker threads are marshalled through each control's Dispatcher.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Win32;
using Newtonsoft.Json;
using FlexInfoTool.Helpers;

// ReSharper disable InconsistentlySynchronizedField
// ReSharper disable InvertIf

namespace FlexInfoTool
{
    public partial class UploaderSettings : Window
    {
        /// <summary>
        /// Holds GlobalVars.Instance. The file lists, the password, the paths and the values bound
        /// to the buttons are all read and written through it.
        /// </summary>
        private GlobalVars GV;
        /// <summary>
        /// Holds the text of InstallInfo.txt when GetInstallInfo has read it. A non-empty stream
        /// adds a Toolbox_Help-About.txt entry to the upload zip and a line to the e-mail body.
        /// </summary>
        private MemoryStream InstallInfoMemoryStream = new MemoryStream();
        private Thread UploaderThread;
        /// <summary>
        /// Maps each download link returned by FileToUploader to the files that went into that zip,
        /// so DownloadLink_SendEmail can list them for whatever link is in the textbox.
        /// </summary>
        private Dictionary<string, List<UploaderFile>> FilesUploaded = new Dictionary<string, List<UploaderFile>>();
        /// <summary>
        /// Set by GetToolboxLogs when that step fails. While it is non-null, ToolboxInfoButton
        /// shows the error text and a click on it shows the stored exception.
        /// </summary>
        private Exception ToolboxInfoException = null;
        public bool IsClosed { get; private set; }
        private int MaxFileSize = 2000; // in Mb -- 2G max size allowed by the Uploader
        /// <summary>
        /// Progress samples for the current upload. FileToUploader replaces the list before the
        /// timer starts, so each speed average covers one upload only.
        /// </summary>
        private List<UploadProgressTimestamp> UploadProgressTimes = new List<UploadProgressTimestamp>();
        /// <summary>
        /// Created anew in FileToUploader for each POST, and cancelled by CancelUpload_OnClick.
        /// </summary>
        private CancellationTokenSource UploadCancelSource;
        public UploaderSettings()
        {
            InitializeComponent();
            IsClosed = false;

            GV = GlobalVars.Instance;
            UploaderFiles.DataContext = GV;
            UploaderFiles.ItemsSource = GV.FlexLogFiles;

            // At construction the stream is empty and no exception is stored, so the button starts
            // hidden. GetToolboxLogs reruns this same test once it has a result.
            ToolboxInfoButton.Visibility = InstallInfoMemoryStream.Length == 0 && ToolboxInfoException == null ? Visibility.Hidden : Visibility.Visible;
            ToolboxInfoButton.Content = ToolboxInfoException == null ? "*Toolbox info included automatically" : "*Error obtaining Toolbox info";

            // These one-way bindings let the worker thread enable, disable and relabel the buttons
            // by setting GV properties, without touching the controls directly.
            SendToUploaderButton.SetBinding(IsEnabledProperty, BindingHelper.CreateOneWayBinding(GV, "UploaderButtonEnabled"));
            SendToUploaderButton.SetBinding(ContentProperty, BindingHelper.CreateOneWayBinding(GV, "UploaderProgress"));
            AddFilesButton.SetBinding(IsEnabledProperty, BindingHelper.CreateOneWayBinding(GV, "UploaderControlsEnabled"));
            AddFolderButton.SetBinding(IsEnabledProperty, BindingHelper.CreateOneWayBinding(GV, "UploaderControlsEnabled"));
            UploaderFiles.SetBinding(IsEnabledProperty, BindingHelper.CreateOneWayBinding(GV, "UploaderControlsEnabled"));
            TosCheckbox.SetBinding(IsEnabledProperty, BindingHelper.CreateOneWayBinding(GV, "UploaderControlsEnabled"));

            // These ServicePointManager settings apply to the whole process, not just this window.
            // Certificates are accepted only when ServerVerification sees no policy errors, only
            // TLS 1.2 is offered, and request bodies are sent without waiting for a 100-Continue
            // reply.
            ServicePointManager.ServerCertificateValidationCallback = ServerVerification;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            ServicePointManager.Expect100Continue = false;
        }
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Lets other code see, through IsClosed, that this window has closed.
            IsClosed = true;
        }
        private void UploaderSettings_OnLoaded(object sender, RoutedEventArgs e)
        {
            // The check runs on its own thread so that the one-second sleep in CheckPassword does
            // not block the window while it loads.
            new Thread(CheckPassword).Start();
        }
        /// <summary>
        /// Checks the password shortly after load and opens UploaderNewPassword only when the check
        /// returns false. A null result, or any exception, is ignored here and is handled again
        /// when Send is clicked.
        /// </summary>
        private async void CheckPassword()
        {
            Thread.Sleep(1000);
            try
            {
                bool? UploaderAccessible = await GV.UploaderCheckPassword();
                if (UploaderAccessible == false)
                {
                    // After the await, the code may be running on a thread-pool thread, so the
                    // dialog is created and shown on the application's UI thread.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        UploaderNewPassword n = new UploaderNewPassword { Owner = this, WindowStartupLocation = WindowStartupLocation.CenterOwner };
                        n.ShowDialog();
                    });
                }
            }
            catch
            {
                // ignored
            }
        }
        /// <summary>
        /// Gate for the upload. The terms box must be checked and the password check must pass. The
        /// check returns true to proceed, false to prompt for a new password, or null when the
        /// server is unreachable. Only then are the controls locked and ZipAndSend started.
        /// </summary>
        private async void SendToUploader_OnClick(object sender, RoutedEventArgs e)
        {
            // ReSharper disable once PossibleInvalidOperationException
            if (TosCheckbox.IsChecked == false)
            {
                MessageBox.Show("You have not agreed to the Uploader Terms of Service");
                return;
            }

            try
            {
                bool? UploadAccessible = await GV.UploaderCheckPassword();
                // ReSharper disable once PossibleInvalidOperationException
                if (UploadAccessible == false)
                {
                    // If the password dialog closes with a false result, the send is abandoned.
                    // Otherwise execution falls through and the upload goes ahead.
                    bool? Cont = new UploaderNewPassword { Owner = this, WindowStartupLocation = WindowStartupLocation.CenterOwner }.ShowDialog();
                    // ReSharper disable once PossibleInvalidOperationException
                    if (Cont == false)
                    {
                        return;
                    }
                }
                else if (UploadAccessible == null)
                {
                    MessageBox.Show("The Crestron Uploader appears to be unreachable.  Please check your network settings", "Uploader Unreachable", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
            }
            catch
            {
                MessageBox.Show("The Crestron Uploader appears to be unreachable.  Please check your network settings", "Uploader Unreachable", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            
            // The controls are locked here, before the thread starts. ZipAndSend unlocks them in
            // its finally block, including on its early returns.
            GV.UploaderControlsEnabled = false;
            // ReSharper disable once PossibleInvalidOperationException
            GV.FinalZipFile = Path.Combine(GV.FinalResultLocation, "FlexInfo_" + GV.UceRoomName + "_" + GV.LogTime.CrestronTime + ".zip");

            // ZipAndSend matches ParameterizedThreadStart. It is async void, so the thread ends at
            // the first await and the rest continues on pool threads.
            UploaderThread = new Thread(ZipAndSend);
            UploaderThread.Start();
        }
        /// <summary>
        /// Builds a temporary zip from the enabled files that still exist, plus the metadata JSON
        /// and any install info, and enforces the size limit. It then either reuses an existing
        /// upload with the same MD5 or calls FileToUploader. It finally shows the link and reports
        /// files that were missing. The temporary zip is deleted on each path that gets past its
        /// creation.
        /// </summary>
        private async void ZipAndSend(object O)
        {
            List<UploaderFile> MissingFiles = new List<UploaderFile>();
            UploaderMetaData UMD = new UploaderMetaData();
            string zipName = null;

            try
            {
                DownloadLinkTextbox.Dispatcher.Invoke(() =>
                {
                    DownloadLinkTextbox.Text = "";
                });

                // get list of files and directories to upload
                GV.UploaderProgress = "Zipping Files";

                // When the final zip already exists, the session list is reset to hold only that
                // zip. Anything else in SessionFiles is dropped from this and later sends.
                if (File.Exists(GV.FinalZipFile))
                {
                    GV.SessionFiles.Clear();
                    GV.SessionFiles.Add(new UploaderFile(GV.FinalZipFile, true, false));
                }
                List<UploaderFile> FilesToUpload = new List<UploaderFile>(GV.SessionFiles.Where(f => f.Enabled == true).ToList());
                if (FilesToUpload.Count == 0)
                {
                    MessageBox.Show("There are no selected files to upload", "Error");
                    return;
                }
                foreach (UploaderFile UF in FilesToUpload)
                {
                    if (!UF.Exists)
                    {
                        MissingFiles.Add(UF);
                    }
                }
                FilesToUpload = GV.SessionFiles.Where(f => f.Enabled == true && f.Exists == true).ToList();
                if (FilesToUpload.Count == 0)
                {
                    MessageBox.Show("There are no files to upload.  All selected files no longer exist.", "Error");
                    return;
                }

                // create meta-data file
                string MetaDataJson = JsonConvert.SerializeObject(UMD.GetMetaData(), Formatting.Indented);

                // create zip file to be sent
                zipName = Path.Combine(GV.GetTempDirectory(), $"SessionFiles_{DateTime.Now:yyyy-MM-dd_HH.mm.ss}.zip");
                // ZipArchiveMode.Create writes a new archive at zipName. The archive must be
                // disposed, which closes the using block, before the file size and hash below are
                // read.
                using (ZipArchive Archive = ZipFile.Open(zipName, ZipArchiveMode.Create))
                {
                    if (InstallInfoMemoryStream.Length > 0)
                    {
                        using (Stream s = Archive.CreateEntry("Toolbox_Help-About.txt").Open())
                        {
                            InstallInfoMemoryStream.WriteTo(s);
                        }
                    }
                    if (MetaDataJson.Length > 0)
                    {
                        using (Stream s = Archive.CreateEntry("Flex_MetaData.json").Open())
                        {
                            using (StreamWriter MetaDataStreamWriter = new StreamWriter(s))
                            {
                                MetaDataStreamWriter.Write(MetaDataJson);
                            }
                        }
                    }
                    foreach (UploaderFile F in FilesToUpload)
                    {
                        if (F.IsFile)
                        {
                            // A plain file goes in at the archive root under its own file name, so
                            // two files with the same name in different folders become two entries
                            // with the same name.
                            Archive.CreateEntryFromFile(F.Filename, Path.GetFileName(F.Filename), CompressionLevel.Optimal);
                        }
                        else if (F.IsDirectory)
                        {
                            // A folder keeps its own name as the top-level directory. Example: for
                            // C:\Logs\Panel the parent is "C:\Logs", which becomes "C:\Logs\", so
                            // C:\Logs\Panel\sub\a.txt loses its first 8 characters and is stored
                            // as "Panel/sub/a.txt".
                            string ParentDir = Directory.GetParent(F.Filename).ToString();
                            if (!ParentDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                            {
                                ParentDir += "\\";
                            }
                            foreach (string Filename in Directory.GetFiles(F.Filename, "*.*", SearchOption.AllDirectories))
                            {
                                // Zip entry names use forward slashes, so the backslashes left
                                // after the prefix is cut off are swapped for '/'.
                                Archive.CreateEntryFromFile(Filename, Filename.Remove(0, ParentDir.Length).Replace('\\', '/'), CompressionLevel.Optimal);
                            }
                        }
                    }
                }

                // upload file
                GV.UploaderProgress = "Uploading File";
                string DownloadLink = "";
                if (File.Exists(zipName))
                {
                    FileInfo fi = new FileInfo(zipName);
                    // Bytes are converted to MiB. Example: 2,147,483,648 bytes / 1,048,576 = 2048,
                    // which is over the 2000 limit, so the zip is deleted and nothing is sent.
                    float Size = fi.Length / (1024f * 1024f);
                    if (Size > MaxFileSize)
                    {
                        MessageBox.Show($"The resulting zip file is too large for the uploader.  Please split into multiple files if required.\r\n\r\nFile Size: {Size:0.00}MB", "File to Large");
                        File.Delete(zipName);
                        return;
                    }
                }

                // check hash and use existing upload if it exists
                string Hash = CalcMd5(zipName);
                // The server is asked for a download with this zip's hash. If one exists, the link
                // is built from the hash without uploading again. The same hash-based link is what
                // FileToUploader returns after a successful upload.
                if (await IsAlreadyUploaded(Hash))
                {
                    DownloadLinkTextbox.Dispatcher.Invoke(() =>
                    {
                        DownloadLinkTextbox.Text = GV.UploaderUrl("https://uploader.crestron.com") + "/download.php?file=" + Hash;
                    });
                    File.Delete(zipName);
                    GV.UploaderProgress = "Send To Uploader";
                    GV.UploaderControlsEnabled = true;
                    GC.Collect();
                    return;
                }

                // upload file
                try
                {
                    // .Result blocks this background thread until the upload ends and wraps any
                    // failure in an AggregateException. Because of that, the handler below unwraps
                    // the exceptions and keeps quiet about a TaskCanceledException, which comes
                    // from the Cancel button or the timeout.
                    DownloadLink = FileToUploader(zipName).Result;
                    if (!FilesUploaded.ContainsKey(DownloadLink))
                    {
                        // The first set of files stored for a link is kept, so a later upload that
                        // yields the same link does not change the list used in the e-mail.
                        FilesUploaded.Add(DownloadLink, FilesToUpload);
                    }
                }
                catch (AggregateException ae)
                {
                    if (ae.InnerExceptions.Count > 0)
                    {
                        foreach (Exception ex in ae.InnerExceptions)
                        {
                            if (!(ex is TaskCanceledException))
                            {
                                MessageBox.Show(ex.Message + "\r\n\r\n" + ex.StackTrace, ex.GetType().ToString());
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message + "\r\n\r\n" + ex.StackTrace, ex.GetType().ToString());
                }

                // If the upload failed, DownloadLink is still empty, so this clears the textbox
                // instead of leaving an old link in it.
                DownloadLinkTextbox.Dispatcher.Invoke(() =>
                {
                    DownloadLinkTextbox.Text = DownloadLink;
                });
                File.Delete(zipName);
                if (MissingFiles.Count > 0)
                {
                    string Msg = string.Empty;
                    foreach (UploaderFile UF in MissingFiles)
                    {
                        // Spaces become non-breaking spaces, so the message box does not wrap a
                        // path at its spaces and each missing path stays on its own line.
                        Msg += UF.Filename.Replace(' ', '\u00A0') + Environment.NewLine;
                    }
                    MessageBox.Show("The following files were not found and were not uploaded:\r\n\r\n" + Msg, "Missing files were not included");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + "\r\n\r\n" + ex.StackTrace, ex.GetType().ToString());
                // Cleanup after an error is best effort. zipName is null when the failure happened
                // before the zip path was chosen.
                try
                {
                    if (zipName != null)
                    {
                        File.Delete(zipName);
                    }
                }
                catch
                {
                    // ignored
                }
            }
            finally
            {
                GV.UploaderProgress = "Send To Uploader";
                GV.UploaderControlsEnabled = true;
                GC.Collect();
            }
        }
        /// <summary>
        /// Copies a picked file into GV.ResultsLocation and, if the final zip exists, also adds the
        /// copy to it as a root entry. File.Copy does not overwrite, so a file with the same name
        /// already in ResultsLocation throws. If the source is missing, an empty string is returned
        /// and the zip is left unchanged.
        /// </summary>
        private string CopyFile_LogFolder(string Filename)
        {
            FileInfo fi = new FileInfo(Filename);
            string NewFilename = string.Empty;
            if (fi.Exists)
            {
                NewFilename = Path.Combine(GV.ResultsLocation, fi.Name);
                File.Copy(Filename, NewFilename);
            }

            if (File.Exists(GV.FinalZipFile) && File.Exists(NewFilename))
            {
                fi = new FileInfo(NewFilename);
                using (ZipArchive Archive = ZipFile.Open(GV.FinalZipFile, ZipArchiveMode.Update))
                {
                    Archive.CreateEntryFromFile(fi.FullName, fi.Name, CompressionLevel.Optimal);
                }
            }

            return NewFilename;
        }
        /// <summary>
        /// Adds each selected file as a copy made by CopyFile_LogFolder. Files already listed are
        /// only re-enabled.
        /// </summary>
        private void AddFiles_OnClick(object sender, RoutedEventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog { Multiselect = true, Title = "Add Files to Upload" };
            // ReSharper disable once PossibleInvalidOperationException
            if (ofd.ShowDialog() == true)
            {
                foreach (string Filename in ofd.FileNames)
                {
                    // A path already in the list, or its copy in ResultsLocation, is re-enabled
                    // rather than added twice. Paths are matched by exact, case-sensitive string comparison.
                    UploaderFile TestFile = GV.FlexLogFiles.Where(K => K.Filename == Filename || K.Filename == Path.Combine(GV.ResultsLocation, Path.GetFileName(Filename))).FirstOrDefault();
                    if (TestFile == null)
                    {
                        string NFilename = CopyFile_LogFolder(Filename);
                        GV.FlexLogFiles.Add(new UploaderFile(NFilename, true, true));
                    }
                    else
                    {
                        if (!TestFile.Enabled)
                        {
                            TestFile.Enabled = true;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Zips a folder into GV.ResultsLocation as "&lt;folder name&gt;.zip" and puts that zip
        /// inside the final zip. Example: C:\Logs\Panel becomes ResultsLocation\Panel.zip. The new
        /// zip's path is returned only when both the final zip and the new zip exist. Otherwise an
        /// empty string is returned, even if the folder zip was written.
        /// </summary>
        private string CopyFolder_LogFolder(string FolderPath)
        {
            DirectoryInfo di = new DirectoryInfo(FolderPath);

            // zip folder to new name
            string NewFolder = Path.Combine(GV.ResultsLocation, di.Name + ".zip");
            Zip Z = new Zip();
            Z.ZipFromDirectory(FolderPath, NewFolder);

            if (File.Exists(GV.FinalZipFile) && File.Exists(NewFolder))
            {
                using (ZipArchive Archive = ZipFile.Open(GV.FinalZipFile, ZipArchiveMode.Update))
                {
                    FileInfo fi = new FileInfo(NewFolder);
                    Archive.CreateEntryFromFile(fi.FullName, fi.Name);
                }
                return NewFolder;
            }

            return string.Empty;
        }
        private void AddFolder_OnClick(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog
            {
                ShowNewFolderButton = false,
                Description = "Add Folder to Upload"
            };
            if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string Path = fbd.SelectedPath;
                if (Directory.Exists(Path))
                {
                    // Here the picked folder path itself is matched against the list, using the
                    // same exact, case-sensitive string comparison as AddFiles_OnClick.
                    UploaderFile TestFile = GV.FlexLogFiles.Where(K => K.Filename == Path).FirstOrDefault();
                    if (TestFile == null)
                    {
                        string NFilename = CopyFolder_LogFolder(Path);
                        GV.FlexLogFiles.Add(new UploaderFile(NFilename, true, true));
                    }
                    else
                    {
                        if (!TestFile.Enabled)
                        {
                            TestFile.Enabled = true;
                        }
                    }
                }
            }
        }
        private void DownloadLink_CopyToClipboard(object sender, RoutedEventArgs e)
        {
            // ReSharper disable once AssignNullToNotNullAttribute
            Clipboard.SetText(DownloadLinkTextbox.Text);
        }
        /// <summary>
        /// Opens the default mail client on a mailto URI that holds the link and the list of
        /// included files. Line breaks are written as %0D%0A, the URL-encoded form of CR LF,
        /// because the body travels inside the URI. Nothing happens when the textbox is empty.
        /// </summary>
        private void DownloadLink_SendEmail(object sender, RoutedEventArgs e)
        {
            string DownloadLink = DownloadLinkTextbox.Text;
            if (string.IsNullOrEmpty(DownloadLink))
            {
                return;
            }
            DateTime T = DateTime.Today;
            string Subject = T.ToShortDateString() + " Crestron Log Files";
            string Body = string.Empty;

            Body += "Dealer Name: <Insert your name>%0D%0A";
            Body += "Case Number: <Insert your case number>%0D%0A%0D%0A";

            Body += $"Your download link is: {DownloadLink}%0D%0A%0D%0A";
            Body += "Included File(s):%0D%0A";
            if (InstallInfoMemoryStream.Length > 0)
            {
                Body += "  Toolbox_Help-About.txt%0D%0A";
            }
            // Files are listed only when the link in the textbox was produced by this window's own
            // upload. A link that came from the already-uploaded path has no entry here.
            if (FilesUploaded.ContainsKey(DownloadLink))
            {
                foreach (UploaderFile UF in FilesUploaded[DownloadLink])
                {
                    Body += "  " + UF.Filename + "%0D%0A";
                }
            }
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo($"mailto:{"" /* To */}?Subject={Subject}&Body={Body}"));
        }
        /// <summary>
        /// Posts the file as the "upfile" field of a multipart form, together with fixed form
        /// fields, using Basic authentication. The upload counts as successful only if the response
        /// body contains the file's name. The returned link is then built from the file's MD5, and
        /// an empty string means the server did not confirm. Cancellation and HTTP errors propagate
        /// to the caller, and the finally block hides the progress controls and stops the speed
        /// timer.
        /// </summary>
        private async Task<string> FileToUploader(string Filename)
        {
            System.Threading.Timer UploadSpeedTimer = null;

            try
            {
                UploadProgressBar.Dispatcher.Invoke(() =>
                {
                    UploadProgressBar.Visibility = Visibility.Visible;
                    UploadProgressBar.Value = 0;
                });

                using (FileStream fs = new FileStream(Filename, FileMode.Open, FileAccess.Read))
                {
                    using (HttpClient Client = new HttpClient())
                    {
                        Client.Timeout = new TimeSpan(0, 10, 0);    // 10 minute timeout
                        // The Basic credential is the Base64 of "uploader:<password>", encoded
                        // with the system's default code page.
                        Client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.Default.GetBytes("uploader:" + GV.UploaderPassword)));
                        // The boundary is ten dashes followed by a GUID in "N" format, which is 32
                        // hex digits with no hyphens.
                        using (MultipartFormDataContent Content = new MultipartFormDataContent($"----------{Guid.NewGuid():N}"))
                        {
                            var UploadProgress = new UploadProgress();
                            UploadProgress.ProgressChanged += UploadStreamProgress_ProgressChanged;
                            // The file stream is wrapped so that its reads raise ProgressChanged,
                            // which drives the progress bar while PostAsync sends the body.
                            ProgressableStreamContent PSC = new ProgressableStreamContent(fs, UploadProgress);
                            Content.Add(PSC, "upfile", Path.GetFileName(Filename));
                            Content.Add(new StringContent("Paste file url here"), "from");
                            Content.Add(new StringContent("1"), "operation");
                            Content.Add(new StringContent("on"), "agreecheck");

                            // The token source is created before the Cancel button is shown, so a
                            // click always finds a source for the current upload.
                            UploadCancelSource = new CancellationTokenSource();
                            CancelUploadButton.Dispatcher.Invoke(() =>
                            {
                                CancelUploadButton.Visibility = Visibility.Visible;
                            });

                            UploadProgressTimes = new List<UploadProgressTimestamp>();
                            // A due time of 0 takes the first sample at once, and a period of 1000
                            // repeats every second. Speed text appears from the second sample
                            // onward.
                            UploadSpeedTimer = new System.Threading.Timer(CheckSpeed, UploadProgress, 0, 1000);

                            Uri u = new UriBuilder(GV.UploaderUrl("https://uploader.crestron.com") + "/ucupld.php").Uri;
                            using (HttpResponseMessage Message = await Client.PostAsync(u, Content, UploadCancelSource.Token))
                            {
                                string Response = await Message.Content.ReadAsStringAsync();

                                FileInfo fi = new FileInfo(Filename);
                                if (Response.Contains(fi.Name))
                                {
                                    return GV.UploaderUrl("https://uploader.crestron.com") + "/download.php?file=" + CalcMd5(Filename);
                                }
                                return string.Empty;
                            }
                        }
                    }
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                UploadProgressBar.Dispatcher.Invoke(() =>
                {
                    UploadProgressBar.Visibility = Visibility.Hidden;
                });
                UploadProgressTextbox.Dispatcher.Invoke(() =>
                {
                    UploadProgressTextbox.Visibility = Visibility.Hidden;
                });
                CancelUploadButton.Dispatcher.Invoke(() =>
                {
                    CancelUploadButton.Visibility = Visibility.Hidden;
                });
                // Change(-1, -1) stops any further callbacks before the timer is disposed, so
                // CheckSpeed cannot sample a finished upload.
                UploadSpeedTimer?.Change(-1, -1);
                UploadSpeedTimer?.Dispose();
            }
            return string.Empty;
        }
        /// <summary>
        /// Runs on a timer thread. The average is taken from the first sample to the latest, so it
        /// is the mean rate since the upload began. Example: 0 bytes at t0 and 8,000,000 bytes at
        /// t0+4 s gives 2,000,000 B/s, shown as 1.91 MiB/s. For a 20,000,000-byte file with
        /// 8,000,000 sent, the remaining time is 12,000,000 / 2,000,000 = 6 s, shown as 00:00:06.
        /// </summary>
        private void CheckSpeed(object O)
        {
            UploadProgress P = O as UploadProgress;

            if (P != null)
            {
                UploadProgressTimes.Add(P.GetUploadProgressTimestamp());
                if (UploadProgressTimes.Count >= 2)
                {
                    string AvgSpeedText = string.Empty;

                    TimeSpan ts = UploadProgressTimes.Last().Timestamp - UploadProgressTimes.First().Timestamp;
                    double Avg = (UploadProgressTimes.Last().BytesUploaded - UploadProgressTimes.First().BytesUploaded) / (ts.TotalMilliseconds / 1000);
                    // The thresholds are decimal while the divisors are binary. For example, 1000
                    // B/s already falls in this branch and is shown as 0.98 KiB/s.
                    if (Avg >= 1000000)
                    {
                        AvgSpeedText = $"{Avg / (1024 * 1024):0.00} MiB/s";
                    }
                    else if (Avg >= 1000)
                    {
                        AvgSpeedText = $"{Avg / 1024:0.00} KiB/s";
                    }
                    else
                    {
                        AvgSpeedText = $"{Avg:0.00} B/s";
                    }
                    TimeSpan TimeRemaining = new TimeSpan(0, 0, (int)((P.Filesize - P.Uploaded) / Avg));

                    UploadProgressTextbox.Dispatcher.Invoke(() =>
                    {
                        UploadProgressTextbox.Text = FormattedSize(P.Filesize) + " @ " + AvgSpeedText + " - Estimated Time Remaining: " + TimeRemaining;
                    });
                    UploadProgressTextbox.Dispatcher.Invoke(() =>
                    {
                        UploadProgressTextbox.Visibility = Visibility.Visible;
                    });
                }
            }
        }
        /// <summary>
        /// Raised from the thread that reads the upload stream, so the new percentage is marshalled
        /// to the progress bar's dispatcher.
        /// </summary>
        private void UploadStreamProgress_ProgressChanged(object sender, UploadProgressEventArgs e)
        {
            UploadProgressBar.Dispatcher.Invoke(() =>
            {
                UploadProgressBar.Value = e.Percent;
            });
        }
        /// <summary>
        /// Loads the interop assembly from the path found by GetToolboxPath, creates its session
        /// class by reflection and calls DebugLogSaveLog to write a zip to the temp folder.
        /// GetInstallInfo then pulls InstallInfo.txt out of that zip. Any failure is stored in
        /// ToolboxInfoException instead of being thrown, and the finally block updates the info
        /// button either way.
        /// </summary>
        private void GetToolboxLogs()
        {
            ToolboxInfoException = null;
            try
            {
                string ToolboxPath = GetToolboxPath();
                if (!string.IsNullOrEmpty(ToolboxPath))
                {
                    Assembly assembly = Assembly.LoadFile(Path.Combine(ToolboxPath, "Crestron.VptCOMServer.interop.dll"));
                    // With throwOnError set to true, a missing type throws instead of returning
                    // null, and the exception is stored by the catch below. The third argument
                    // makes the name match case-insensitive.
                    Type VptSession = assembly.GetType("Crestron.Toolbox.VptCOMServer.Interop.VptSession5Class", true, true);
                    if (VptSession != null)
                    {
                        MethodInfo MI = VptSession.GetMethod("DebugLogSaveLog");
                        if (MI != null)
                        {
                            ParameterInfo[] Pars = MI.GetParameters();
                            object ToolboxVptSession = System.Activator.CreateInstance(VptSession);
                            if (Pars.Length > 0)
                            {
                                string TempDir = GV.GetTempDirectory();

                                object[] Parameters = new object[] { Path.Combine(TempDir,"ToolboxLogs.Zip"), 1, 1, -1, 0 };
                                MI.Invoke(ToolboxVptSession, Parameters);
                                GetInstallInfo(Path.Combine(TempDir, "ToolboxLogs.Zip"));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ToolboxInfoException = ex;
            }
            finally
            {
                ToolboxInfoButton.Dispatcher.Invoke(() =>
                {
                    ToolboxInfoButton.Visibility = InstallInfoMemoryStream.Length == 0 && ToolboxInfoException == null ? Visibility.Hidden : Visibility.Visible;
                    ToolboxInfoButton.Content = ToolboxInfoException == null ? "*Toolbox info included automatically" : "*Error obtaining Toolbox info";
                });
            }
        }
        /// <summary>
        /// Replaces InstallInfoMemoryStream with the contents of the archive's InstallInfo.txt
        /// entry. If the entry is missing, GetEntry returns null and the resulting exception is
        /// shown in a message box.
        /// </summary>
        private void GetInstallInfo(string Filename)
        {
            try
            {
                using (FileStream fs = new FileStream(Filename, FileMode.Open, FileAccess.Read))
                {
                    ZipArchive Archive = new ZipArchive(fs);
                    using (Stream s = Archive.GetEntry("InstallInfo.txt").Open())
                    {
                        if (InstallInfoMemoryStream != null)
                        {
                            InstallInfoMemoryStream.Close();
                        }
                        InstallInfoMemoryStream = new MemoryStream();
                        s.CopyTo(InstallInfoMemoryStream);
                    }
                }

                // The delete comes after the using block, once the file stream is closed, so the
                // file is no longer held open when it is removed.
                File.Delete(Filename);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + "\r\n\r\n" + ex.StackTrace, ex.GetType().ToString());
            }
        }
        /// <summary>
        /// Reads the "Install Path" value through the 32-bit registry view of HKLM, so on 64-bit
        /// Windows the 32-bit program's key is the one found. A missing key gives an empty string.
        /// A missing value gives null, which the caller's IsNullOrEmpty test also covers.
        /// </summary>
        private string GetToolboxPath()
        {
            try
            {
                string Subkey = @"SOFTWARE\Crestron Electronics Inc.\Crestron Toolbox";
                using (RegistryKey BaseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                {
                    using (RegistryKey SubKey = BaseKey.OpenSubKey(Subkey))
                    {
                        if (SubKey != null)
                        {
                            return ((string)SubKey.GetValue("Install Path"));
                        }

                        return string.Empty;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.GetType() + "\r\n\r\n" + ex.Message + "\r\n\r\n" + ex.StackTrace, "Error Getting Toolbox Install Path");
            }

            return string.Empty;
        }
        private void TosLink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Opens the terms link with the system's default handler, then syncs the Send button
            // with the checkbox state.
            System.Diagnostics.Process.Start(e.Uri.ToString());
            // ReSharper disable once PossibleInvalidOperationException
            GV.UploaderButtonEnabled = TosCheckbox.IsChecked == true;
        }
        /// <summary>
        /// Dropped paths that exist as a file or a folder are added to GV.SessionFiles as they are,
        /// with no copy into ResultsLocation and no change to the final zip. Paths already listed
        /// are only re-enabled. GetData returns null when the drop is not a file list.
        /// </summary>
        private void UploaderFiles_OnDrop(object sender, DragEventArgs e)
        {
            string[] droppedItems = (string[])e.Data.GetData(DataFormats.FileDrop);
            if (droppedItems == null)
            {
                return;
            }

            AddFilesButton.Focus();
            foreach (string F in droppedItems)
            {
                if (File.Exists(F) || Directory.Exists(F))
                {
                    UploaderFile TestFile = GV.SessionFiles.Where(K => K.Filename == F).FirstOrDefault();
                    if (TestFile == null)
                    {
                        GV.SessionFiles.Add(new UploaderFile(F, true, true));
                    }
                    else
                    {
                        if (!TestFile.Enabled)
                        {
                            TestFile.Enabled = true;
                        }
                    }
                }
            }
        }
        private void ToolboxInfoButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (ToolboxInfoException != null)
            {
                MessageBox.Show(ToolboxInfoException.Message + "\r\n\r\n" + ToolboxInfoException.StackTrace, ToolboxInfoException.GetType().ToString());
            }
            else
            {
                MessageBox.Show("The contents of Crestron Toolbox's Help/About will be included in the zip file automatically.", "Toolbox info included automatically");
            }
        }
        /// <summary>
        /// The Cancel button becomes visible only after FileToUploader creates the source, and the
        /// cancellation makes the pending PostAsync end with a TaskCanceledException.
        /// </summary>
        private void CancelUpload_OnClick(object sender, RoutedEventArgs e)
        {
            UploadCancelSource.Cancel();
        }
        /// <summary>
        /// Hashes the file through a 512 KiB buffer and writes each of the 16 bytes as two
        /// lowercase hex digits (0x0A becomes "0a"), giving 32 characters. A read error yields an
        /// empty string.
        /// </summary>
        private string CalcMd5(string FilePath)
        {
            MD5 md5 = MD5.Create();
            string Md5 = string.Empty;
            try
            {
                using (Stream stream = File.OpenRead(FilePath))
                {
                    using (Stream s = new BufferedStream(stream, 1024 * 512))
                    {
                        byte[] hash = md5.ComputeHash(s);
                        foreach (byte b in hash)
                        {
                            Md5 += b.ToString("x2");
                        }
                    }
                }
            }
            catch
            {
                // ignored
            }
            return Md5;
        }
        /// <summary>
        /// Returns true only for a success status whose body lacks the "Invalid download link"
        /// marker. Network exceptions are not caught here and reach ZipAndSend's outer handler.
        /// </summary>
        private async Task<bool> IsAlreadyUploaded(string Hash)
        {
            HttpClient Client = new HttpClient { DefaultRequestHeaders = { Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.Default.GetBytes("uploader:" + GV.UploaderPassword))) } };
            HttpResponseMessage Response = await Client.GetAsync(GV.UploaderUrl("https://uploader.crestron.com") + "/download.php?file=" + Hash);
            if (Response.IsSuccessStatusCode)
            {
                string body = await Response.Content.ReadAsStringAsync();
                if (!body.Contains("Invalid download link"))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Installed process-wide in the constructor. It accepts a server certificate only when the
        /// SSL policy check reports no errors.
        /// </summary>
        private bool ServerVerification(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }
        /// <summary>
        /// Picks the largest binary unit the size reaches and prints it with two decimals. Example:
        /// 1,572,864 is at least 2^20, so it shows as 1.50 MiB, while 512 shows as 512.00 bytes.
        /// </summary>
        private string FormattedSize(long Size)
        {
            if (Size >= Math.Pow(2, 30))
            {
                double dSize = Size / Math.Pow(2, 30);
                return $"{dSize.ToString("0.00")} GiB";
            }
            if (Size >= Math.Pow(2, 20))
            {
                double dSize = Size / Math.Pow(2, 20);
                return $"{dSize.ToString("0.00")} MiB";
            }
            if (Size >= Math.Pow(2, 10))
            {
                double dSize = Size / Math.Pow(2, 10);
                return $"{dSize.ToString("0.00")} KiB";
            }

            {
                double dSize = Size / 1;
                return $"{dSize.ToString("0.00")} bytes";
            }
        }

        /// <summary>
        /// The help text ends with GV.FinalResultLocation, so users who cannot use the upload
        /// service can find the logs there.
        /// </summary>
        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            GenericMessageBox gmb = new GenericMessageBox();
            gmb.Message =
                $"Flex log files listed are ready to be uploaded to the Crestron Upload server. This will include log files from the UC-Engine and associated control panels. Any additional files that are requested by support can be added by selecting either the 'Add Folder' or 'Add Other File(s)' buttons prior to upload.{Environment.NewLine}" +
                $"{Environment.NewLine}" +
                $"When all files are listed and ready, please check 'Uploader Terms of Service' box and then select 'Send To Uploader' button.{Environment.NewLine}" +
                $"{Environment.NewLine}" +
                $"NOTE - Some organizations may not allow the use of external upload services due to network restrictions. If needed, logs files can be located in folder below and provided to Crestron support.{Environment.NewLine}" +
                $"{GV.FinalResultLocation}";
            gmb.Header = "Uploader Help";
            gmb.ShowDialog();
        }

        /// <summary>
        /// Keeps GV.UploaderButtonEnabled matched to the checkbox, which in turn enables the Send
        /// button through its binding.
        /// </summary>
        private void TosCheckbox_OnChecked(object sender, RoutedEventArgs e)
        {
            // ReSharper disable once PossibleInvalidOperationException
            GV.UploaderButtonEnabled = TosCheckbox.IsChecked == true;
        }
    }
}
