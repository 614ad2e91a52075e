/*
 * Drives an application self-update: it reads a JSON manifest from an update server and compares
 * its version with the running one. If the user agrees, it downloads the installer into a temp
 * folder and checks its MD5 hash. GetManifest must run first, because it fills the manifest,
 * server URLs and installer path that AuDialogResult and the download handlers read later.
 * Progress and results flow from a WebClient through FileDownloader's static events into this
 * class's handlers, which turn them into dialog, progress and completion events. The UI answers by
 * calling AuDialogResult: Yes starts the download and OK asks to restart into the installer.
 */
using System;
using System.Net;
using System.IO;
using Newtonsoft.Json;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Forms;

namespace MiveLor.Helpers.AutoUpdate
{
    // IAutoUpdate
    public class AutoUpdate: IAutoUpdate
    {
        #region Events

        /// <summary>
        /// Raised whenever the dialog should change; it carries the text, the height, which button
        /// groups and progress grid are visible, and whether to show the window modally.
        /// </summary>
        public event EventHandler<AuMessageBox> AuDialogStatus;
        protected virtual void AuDialogStatusEvent(AuMessageBox AuMsgBox)
        {
            AuDialogStatus?.Invoke(this, AuMsgBox);
        }
        /// <summary>
        /// Raised with the download percentage, 0 to 100, as the WebClient reports it.
        /// </summary>
        public event EventHandler<int> AuDownloadProgress;
        protected virtual void AuDownloadProgressEvent(int Progress)
        {
            AuDownloadProgress?.Invoke(this, Progress);
        }
        /// <summary>
        /// Raised to end the flow: with Abort when an automatic check finds nothing, or with OK
        /// after the user confirms the finished download. The listener decides from
        /// FileDownloadState whether to launch the installer.
        /// </summary>
        public event EventHandler<AuCompleteEventHandle> AuDownloadComplete;
        protected virtual void AuDownloadCompleteEvent(AuCompleteEventHandle handle)
        {
            AuDownloadComplete?.Invoke(this, handle);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Full path of the running executable, built by SetInstallerLocation; the completion
        /// message only checks that it exists.
        /// </summary>
        private string ExeCurrentDir = string.Empty;
        private string InstallerDownloadDir = string.Empty;
        /// <summary>
        /// Local installer path. It stays empty when the manifest's file name resolves outside the
        /// download folder, and GetManifest then stops before offering the update.
        /// </summary>
        public string InstallerDownloadFile { get; private set; } = string.Empty;
        /// <summary>
        /// Expected MD5 from the manifest, compared with the downloaded file's hash in
        /// CheckManifestHash.
        /// </summary>
        private string InstallerDownloadHash = string.Empty;
        private string Message = string.Empty;
        public AutoUpdateEnable AutoUpdateEnable { get; set; }
        public AuCheckMethod AutoUpdateCheckMethod { get; set; }
        /// <summary>
        /// Manifest and installer base URLs; GetManifest replaces them and AuDialogResult reads
        /// them again to build the download URL.
        /// </summary>
        private AuManifestUrl AutoUpdateCloudUrl = new AuManifestUrl();
        /// <summary>
        /// One instance is shared by all completion events, so the FileDownloadState set by the
        /// download handler is still present when the later OK answer raises the event.
        /// </summary>
        private AuCompleteEventHandle AuCompleteHandle = new AuCompleteEventHandle();
        /// <summary>
        /// Last manifest that offered a newer version; AuDialogResult takes its FileName.
        /// </summary>
        private JsonAuManifest JsonAuManifest = new JsonAuManifest();

        #endregion

        #region Private Methods

        /// <summary>
        /// Creates or reuses a temp subfolder named after the executable without its extension; for
        /// example, an app Tool.exe downloads into %TEMP%\Tool\. The manifest file name is resolved
        /// against that folder and kept only if the full path still lies under it. So setup.exe
        /// becomes %TEMP%\Tool\setup.exe, while ..\setup.exe resolves to %TEMP%\setup.exe and
        /// leaves InstallerDownloadFile empty.
        /// </summary>
        private void SetInstallerLocation(string DownloadFileName, string DownloadFileHash, AppDomain Application)
        {
            ExeCurrentDir = Path.Combine(Application.BaseDirectory, Path.GetFileName(Application.FriendlyName));
            InstallerDownloadDir =
                Directory.CreateDirectory(
                    Path.Combine(Path.GetTempPath(),
                    Path.GetFileNameWithoutExtension(Application.FriendlyName))).FullName;
            string downloadFile = Path.GetFullPath(Path.Combine(InstallerDownloadDir, DownloadFileName));
            // The added trailing separator makes the prefix test match whole folder names, so a
            // sibling such as %TEMP%\Tool2\x does not pass as lying inside %TEMP%\Tool.
            string downloadRoot = InstallerDownloadDir.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            InstallerDownloadFile = downloadFile.StartsWith(downloadRoot, StringComparison.OrdinalIgnoreCase)
                ? downloadFile
                : string.Empty;
            InstallerDownloadHash = DownloadFileHash;
        }

        #endregion

        #region Dialog Options

        /// <summary>
        /// Modal question state: a tall layout with Yes/No buttons; the user's choice comes back
        /// through AuDialogResult.
        /// </summary>
        private void SetDialogAvailable(string Message)
        {
            // Update available is available YES/NO

            AuDialogStatusEvent(new AuMessageBox
            {
                MessageBoxShow = AuShowMsgBox.ShowDialog,
                Height = 180,
                Message = Message,
                ButtonsYesNo = Visibility.Visible,
                ButtonsOK = Visibility.Hidden,
                GridProgress = Visibility.Hidden
            });
        }
        private void SetDialogNotAvailable(string Message)
        {
            // No update available

            AuDialogStatusEvent(new AuMessageBox
            {
                MessageBoxShow = AuShowMsgBox.ShowDialog,
                Height = 180,
                Message = Message,
                ButtonsYesNo = Visibility.Hidden,
                ButtonsOK = Visibility.Visible,
                GridProgress = Visibility.Hidden
            });
        }
        /// <summary>
        /// Non-modal, shorter layout (96) showing only the progress grid, so the window stays up
        /// while the download runs and progress events fill it.
        /// </summary>
        private void SetDialogProgress()
        {
            // Update available update Download Progress Bar

            AuDialogStatusEvent(new AuMessageBox
            {
                MessageBoxShow = AuShowMsgBox.Show,
                Height = 96,
                Message = string.Empty,
                ButtonsYesNo = Visibility.Hidden,
                ButtonsOK = Visibility.Hidden,
                GridProgress = Visibility.Visible
            });
        }
        /// <summary>
        /// Final message with only OK; pressing it calls AuDialogResult with OK, which raises the
        /// completion event.
        /// </summary>
        private void SetDialogComplete(string Message)
        {
            // Update available download complete OK

            AuDialogStatusEvent(new AuMessageBox
            {
                Height = 180,
                Message = Message,
                ButtonsYesNo = Visibility.Hidden,
                ButtonsOK = Visibility.Visible,
                GridProgress = Visibility.Hidden
            });
        }

        #endregion

        #region Public Method

        /// <summary>
        /// Reads the manifest for this application and picks the next step. For a newer version
        /// with a usable installer path, it stores the manifest and asks the user through the
        /// Yes/No dialog. For the same or an older version, a manual check shows a no-update box
        /// and an automatic one raises completion with Abort. If the manifest cannot be read,
        /// UceManifest has already shown an error box; an automatic check then also raises Abort,
        /// and a manual one does nothing more.
        /// </summary>
        public void GetManifest(Version RunningVersion, AuCheckMethod CheckMethod, AppDomain ApplicationDomain, string AutoUpdateUrl)
        {
            // The application name is the AppDomain's friendly name without its extension;
            // GetManifestUrl removes its spaces and lowercases it to form the server folder.
            AutoUpdateCloudUrl = FileDownloader.GetManifestUrl(
                Path.GetFileNameWithoutExtension(ApplicationDomain.FriendlyName),
                AutoUpdateUrl
                );

            if (FileDownloader.UceManifest(out JsonAuManifest manifest, AutoUpdateCloudUrl.ManifestUrl))
            {
                if (CheckManifestVersions(RunningVersion, manifest.FileVersion))
                {
                    SetInstallerLocation(
                        manifest.FileName,
                        manifest.Md5Hash,
                        ApplicationDomain
                        );

                    // An installer path outside the download folder ends the check silently: there
                    // is no dialog and no completion event.
                    if (string.IsNullOrEmpty(InstallerDownloadFile))
                        return;

                    // Stored only after the path check, so a rejected manifest never replaces the
                    // stored one.
                    this.JsonAuManifest = manifest;

                    Message = "Application update is available.\r\n" +
                        "Would you like to download the new version?\r\n\r\n" +
                        string.Format("Current Version: {0}\r\nUpdate Version: {1}", RunningVersion, manifest.FileVersion);
                    SetDialogAvailable(Message);
                }
                else
                {
                    if (CheckMethod == AuCheckMethod.Manual)
                    {
                        System.Windows.Forms.MessageBox.Show(
                            "No update found...",
                            "Application Update",
                            System.Windows.Forms.MessageBoxButtons.OK,
                            System.Windows.Forms.MessageBoxIcon.Asterisk
                            );
                    }
                    else
                    {
                        AuCompleteHandle.DialogResult = DialogResult.Abort;
                        AuDownloadCompleteEvent(AuCompleteHandle);
                    }
                }
            }
            else if (CheckMethod == AuCheckMethod.Auto)
            {
                AuCompleteHandle.DialogResult = DialogResult.Abort;
                AuDownloadCompleteEvent(AuCompleteHandle);
            }
        }
        /// <summary>
        /// Handles the user's answer. Yes shows the progress state, uses a 10-second HEAD request
        /// to check that the installer exists on the server, and then either starts the
        /// asynchronous download or reports failure. OK forwards the answer as a completion event
        /// so the listener can restart into the installer. Any other answer, such as No, does
        /// nothing here.
        /// </summary>
        public void AuDialogResult(DialogResult Result)
        {
            if (Result == DialogResult.Yes)
            {
                SetDialogProgress();

                // AppUrl already ends with a slash, so appending the file name gives
                // <base>/tool/setup.exe.
                var fileUrl = AutoUpdateCloudUrl.AppUrl + this.JsonAuManifest.FileName;

                if (FileDownloader.CheckIfExist(fileUrl, 10000))
                {
                    // FileDownloader's events are static, so these handlers attach to the class,
                    // not to the downloader instance that DownloadFile creates.
                    FileDownloader.OnDownloadComplete += FileDownloader_OnDownloadComplete;
                    FileDownloader.OnDownloadProgress += FileDownloader_OnDownloadProgress;
                    FileDownloader.DownloadFile(fileUrl,
                        InstallerDownloadFile, 1000);
                }
                else
                {
                    // No download happened, so the OK that follows must not lead to launching an
                    // installer.
                    AuCompleteHandle.FileDownloadState = false;
                    SetDialogComplete("Update download failed.\r\n\r\nInstaller file could not be found.");
                }
            }
            if (Result == DialogResult.OK)
            {
                // Restart the application
                AuCompleteHandle.DialogResult = Result;
                // Carries the FileDownloadState from the download step; the listener launches the
                // installer only when it is true.
                AuDownloadCompleteEvent(AuCompleteHandle);
            }
        }
        private void FileDownloader_OnDownloadProgress(System.Net.DownloadProgressChangedEventArgs progress)
        {
            AuDownloadProgressEvent(progress.ProgressPercentage);
        }
        /// <summary>
        /// Runs once the asynchronous download ends. On success, the completion message appears
        /// only when both the running executable and the downloaded file exist. FileDownloadState
        /// becomes true only if the file also matches the manifest's MD5. On error, the failure
        /// message is shown and the state is false.
        /// </summary>
        private void FileDownloader_OnDownloadComplete(bool state)
        {
            if (state)
            {
                if (File.Exists(ExeCurrentDir) && File.Exists(InstallerDownloadFile))
                {
                    Message = "Update Download Complete.\r\n\r\n" +
                        "Application will close\r\n" +
                        "to install update.";
                    SetDialogComplete(Message);
                }
                AuCompleteHandle.FileDownloadState = CheckDownloadFile();
            }
            else
            {
                AuCompleteHandle.FileDownloadState = false;
                SetDialogComplete("Update download failed.");
            }
        }


        #endregion

        #region Internal Checks

        /// <summary>
        /// True only when the installer file exists and its hash equals the one from the manifest.
        /// </summary>
        private bool CheckDownloadFile()
        {
            bool fileExits = File.Exists(InstallerDownloadFile);
            bool md5isEqual = CheckManifestHash(InstallerDownloadHash);
            if (fileExits && md5isEqual)
                return true;
            else
                return false;
        }
        /// <summary>
        /// GetMd5Hash returns lowercase hex and == compares ordinally and case-sensitively, so the
        /// manifest must list the hash in lowercase to match.
        /// </summary>
        private bool CheckManifestHash(string Hash)
        {
            if (Md5Hash.GetMd5Hash(InstallerDownloadFile) == Hash)
                return true;
            else
                return false;
        }
        private bool CheckManifestVersions(Version RunningVer, Version DownloadedVer)
        {
            if (RunningVer.CompareTo(DownloadedVer) < 0)
                return true;
            else
                return false;
        }
        private bool CheckManifestVersions(string DownloadedHash, Version RunningVer, Version DownloadedVer)
        {
            if (Md5Hash.GetMd5Hash(ExeCurrentDir) != DownloadedHash &&
                RunningVer.CompareTo(DownloadedVer) < 0)
                return true;
            else
                return false;
        }

        #endregion
    }

    #region Structures

    /// <summary>
    /// State carried by AuDownloadComplete: whether a verified installer is on disk, and which
    /// answer ended the flow (Abort or OK).
    /// </summary>
    public class AuCompleteEventHandle
    {
        public bool FileDownloadState { get; internal set; }
        public DialogResult DialogResult { get; internal set; }
    }
    /// <summary>
    /// Describes one dialog state; the setters are internal, so only this assembly builds it. Any
    /// visibility a state does not set defaults to Hidden.
    /// </summary>
    public class AuMessageBox
    {
        public string Message { get; internal set; } = string.Empty;
        public Visibility ButtonsYesNo { get; internal set; } = Visibility.Hidden;
        public Visibility ButtonsOK { get; internal set; } = Visibility.Hidden;
        public Visibility GridProgress { get; internal set; } = Visibility.Hidden;
        public int Height { get; internal set; }
        public AuShowMsgBox MessageBoxShow { get; internal set; }
    }
    /// <summary>
    /// Pair of URLs derived from the update base: the manifest JSON and the folder that holds the
    /// installer.
    /// </summary>
    internal class AuManifestUrl
    {
        #region Construction

        internal virtual AuManifestUrl AppUpdateUrl()
        {
            return new AuManifestUrl();
        }

        #endregion

        #region Private Variables

        public string ManifestUrl { get; set; } = string.Empty;
        public string AppUrl { get; set; } = string.Empty;

        #endregion
    }
    /// <summary>
    /// Shape of the manifest JSON as Json.NET fills it.
    /// </summary>
    internal class JsonAuManifest
    {
        public string DeviceName { get; set; }
        public Version FileVersion { get; set; }
        public string Md5Hash { get; set; }
        public string FileName { get; set; }
    }
    /// <summary>
    /// Static helpers for the update HTTP calls, plus an instance that performs one asynchronous
    /// file download. Progress and completion go out through static events shared by all instances.
    /// </summary>
    internal class FileDownloader : AuManifestUrl
    {
        private readonly string _url;
        private readonly string _fullPathWhereToSave;

        /// <summary>
        /// Constructs a new instance of the class
        /// </summary>
        /// <param name="url">URL of file to be downloaded</param>
        /// <param name="fullPathWhereToSave">full local ressource path to save the file</param>
        public FileDownloader(string url, string fullPathWhereToSave)
        {
            if (string.IsNullOrEmpty(url))
                throw new ArgumentNullException("url");

            if (string.IsNullOrEmpty(fullPathWhereToSave))
                throw new ArgumentNullException("fullPathWhereToSave");

            this._url = url;
            this._fullPathWhereToSave = fullPathWhereToSave;
        }

        #region DLL methods

        /// <summary>
        /// Sends a HEAD request with the given timeout in milliseconds and returns true only for
        /// status 200. Any exception, including the WebException thrown for a 404 or a timeout,
        /// gives false. The response is closed in finally on both paths.
        /// </summary>
        public static bool CheckIfExist(string url, int timeout)
        {
            HttpWebResponse response = null;
            var request = (HttpWebRequest)HttpWebRequest.Create(new Uri(url));

            request.Method = "HEAD";
            request.Timeout = timeout;

            bool result = false;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
                result = response.StatusCode == HttpStatusCode.OK;
            }
            catch
            {
                result = false;
            }
            finally
            {
                if (response != null)
                    response.Close();
            }

            return result;
        }
        /// <summary>
        /// Downloads and deserializes the manifest with a blocking GET. On any failure it shows a
        /// message box with the reason, sets Manifest to null and returns false, so callers never
        /// see an exception.
        /// </summary>
        public static bool UceManifest(out JsonAuManifest Manifest, string URL)
        {
            try
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(new Uri(URL));
                req.Method = "GET";

                HttpWebResponse resp = (HttpWebResponse)req.GetResponse();
                string response = new StreamReader(resp.GetResponseStream()).ReadToEnd();

                resp.Close();
                resp.Dispose();

                Manifest = JsonConvert.DeserializeObject<JsonAuManifest>(response);
                return true;
            }
            catch (WebException wex)
            {
                Console.WriteLine(wex.Message);
                System.Windows.Forms.MessageBox.Show(
                    "Check for update failed" +
                    "\r\n\r\nReason: " + wex.Message,
                    "Application Update",
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Asterisk);
                Manifest = null;
                return false;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                System.Windows.Forms.MessageBox.Show(
                    "Check for update failed" +
                    "\r\n\r\nReason: " + ex.Message,
                    "Application Update",
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Asterisk);
                Manifest = null;
                return false;
            }
        }
        /// <summary>
        /// Builds both URLs from a base and the application name. For example, base &lt;base&gt;
        /// and name Flex Tool give &lt;base&gt;/flextool/UpdateManifest.json and
        /// &lt;base&gt;/flextool/. An empty base falls back to the built-in default.
        /// </summary>
        public static AuManifestUrl GetManifestUrl(string ApplicationName, string AutoUpdateUrl)
        {
            string name = ApplicationName.Replace(" ", string.Empty).ToLower();
            string url = string.Empty;

            if (!string.IsNullOrEmpty(AutoUpdateUrl))
            {
                url = AutoUpdateUrl;
            }
            else
            {
                url = "https://updates.example/online_help_web_files_public";
            }

            return new AuManifestUrl()
            {
                ManifestUrl = url  + @"/" + name + "/UpdateManifest.json",
                AppUrl = url + @"/" + name + @"/"
            };
        }
        /// <summary>
        /// Creates the target folder and deletes any existing file at the target path, so the new
        /// download starts from scratch. It then calls DownloadFileAsync, which returns at once;
        /// progress and completion arrive later through the WebClient callbacks. Errors while
        /// starting are only written to the console.
        /// </summary>
        public void StartDownload(int timeout)
        {
            try
            {
                System.IO.Directory.CreateDirectory(Path.GetDirectoryName(_fullPathWhereToSave));

                FileInfo TheFile = new FileInfo(_fullPathWhereToSave);
                if (TheFile.Exists)
                {
                    File.Delete(_fullPathWhereToSave);
                }

                WebClient webClient = new WebClient();
                webClient.DownloadFileCompleted += new AsyncCompletedEventHandler(WebClientDownloadCompleted);
                webClient.DownloadProgressChanged += new System.Net.DownloadProgressChangedEventHandler(WebClientDownloadProgressChanged);
                Console.WriteLine("Downloading file:");
                webClient.DownloadFileAsync(new Uri(_url), _fullPathWhereToSave);
                webClient.Dispose();
            }
            catch (Exception e)
            {
                Console.WriteLine("Was not able to download file!");
                Console.Write(e);
            }
        }

        #endregion

        #region Events

        public delegate void DownloadProgress(System.Net.DownloadProgressChangedEventArgs progress);
        public static event DownloadProgress OnDownloadProgress;
        /// <summary>
        /// Forwards each progress report to the static OnDownloadProgress event and rewrites the
        /// percentage on one console line.
        /// </summary>
        public void WebClientDownloadProgressChanged(object sender, System.Net.DownloadProgressChangedEventArgs e)
        {
            OnDownloadProgress(e);
            Console.Write("\r     -->    {0}%.", e.ProgressPercentage);
        }
        public delegate void DownloadComplete(bool state);
        public static event DownloadComplete OnDownloadComplete;
        /// <summary>
        /// Maps the asynchronous result to a bool, true when no error was reported and false
        /// otherwise, and raises OnDownloadComplete with it.
        /// </summary>
        private void WebClientDownloadCompleted(object sender, AsyncCompletedEventArgs args)
        {
            bool state = false;
            if (args.Error != null)
            {
                Console.Write(args.Error.ToString());
                state = false;
            }
            else
            {
                Console.WriteLine(Environment.NewLine + "Download finished!");
                state = true;
            }
            OnDownloadComplete(state);
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// One-shot entry point that builds a downloader and starts it; the constructor throws
        /// ArgumentNullException for an empty URL or path.
        /// </summary>
        public static void DownloadFile(string url, string fullPathWhereToSave, int timeoutInMilliSec)
        {
            new FileDownloader(url, fullPathWhereToSave).StartDownload(timeoutInMilliSec);
        }

        #endregion
    }
    public static class Md5Hash
    {
        /// <summary>
        /// Returns the file's MD5 as 32 lowercase hex digits with the dashes that BitConverter
        /// inserts removed. Any error, such as a missing or locked file, is written to the console
        /// and yields an empty string.
        /// </summary>
        public static string GetMd5Hash(string Filename)
        {
            try
            {
                using (var md5 = MD5.Create())
                {
                    using (var stream = File.OpenRead(Filename))
                    {
                        var hash = md5.ComputeHash(stream);
                        return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return string.Empty;
            }
        }
    }

    #endregion
}
