/*
 * Checks a web-hosted JSON manifest for a newer build of the running application, downloads the
 * installer, and verifies it. The host drives it: GetManifest fetches the manifest and, when the
 * version is newer, raises AuDialogStatus with a Yes/No dialog state; the host then passes the
 * user's answer to AuDialogResult. A Yes checks that the file is reachable and starts an async
 * download through FileDownloader's static events, which are relayed as AuDownloadProgress and end
 * in an MD5 check against the manifest hash. An OK answer, or an automatic check with no update,
 * raises AuDownloadComplete with a handle the host reads for the outcome.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Forms;
using Newtonsoft.Json;

namespace MiveLor.Helpers.AutoUpdate
{
    /// <summary>
    /// The manifest, URLs, paths and completion handle are kept in fields between GetManifest and
    /// AuDialogResult, so AuDialogResult depends on a prior GetManifest that found an update.
    /// </summary>
    public class AutoUpdate : IAutoUpdate
    {
        public AutoUpdateEnable AutoUpdateEnable { get; set; }
        public AuCheckMethod AutoUpdateCheckMethod { get; set; }
        public string InstallerDownloadFile { get; private set; } = string.Empty;

        private string ExeCurrentDir = string.Empty;
        private string InstallerDownloadDir = string.Empty;
        private string InstallerDownloadHash = string.Empty;
        private string Message = string.Empty;
        private AuManifestUrl AutoUpdateCloudUrl = new AuManifestUrl();
        private AuCompleteEventHandle AuCompleteHandle = new AuCompleteEventHandle();
        private JsonAuManifest JsonAuManifest = new JsonAuManifest();

        private void SetInstallerLocation(string DownloadFileName, string DownloadFileHash, AppDomain Application)
        {
            // Despite its name, this holds the full path of the running executable file, not a
            // directory.
            ExeCurrentDir = Path.Combine(Application.BaseDirectory, Path.GetFileName(Application.FriendlyName));
            // A folder named after the application, without its extension, under the user's temp
            // path. CreateDirectory returns the existing folder if there is one.
            InstallerDownloadDir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(Application.FriendlyName))).FullName;
            InstallerDownloadFile = Path.Combine(InstallerDownloadDir, DownloadFileName);
            InstallerDownloadHash = DownloadFileHash;
        }

        /// <summary>
        /// If the manifest can't be fetched or parsed, UceManifest shows its own message and
        /// nothing else is raised here.
        /// </summary>
        public void GetManifest(Version RunningVersion, AuCheckMethod CheckMethod, AppDomain ApplicationDomain, string AutoUpdateUrl)
        {
            AutoUpdateCloudUrl = FileDownloader.GetManifestUrl(Path.GetFileNameWithoutExtension(ApplicationDomain.FriendlyName), AutoUpdateUrl);
            if (FileDownloader.UceManifest(out JsonAuManifest Manifest, AutoUpdateCloudUrl.ManifestUrl))
            {
                // An update is offered only when the manifest version is strictly higher.
                // Version.CompareTo treats null as smaller, so a manifest with no version offers
                // nothing.
                if (CheckManifestVersions(RunningVersion, Manifest.FileVersion))
                {
                    SetInstallerLocation(Manifest.FileName, Manifest.Md5Hash, ApplicationDomain);

                    JsonAuManifest = Manifest;
                    Message = "Application update is available.\r\n" +
                              "Would you like to download the new version?\r\n\r\n" +
                              string.Format("Current Version: {0}\r\nUpdate Version: {1}", RunningVersion, Manifest.FileVersion);
                    SetDialogAvailable(Message);
                }
                else
                {
                    // A manual check tells the user directly; an automatic check stays silent and
                    // reports Abort through AuDownloadComplete.
                    if (CheckMethod == AuCheckMethod.Manual)
                    {
                        MessageBox.Show("No update found...", "Application Update", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    else
                    {
                        AuCompleteHandle.DialogResult = DialogResult.Abort;
                        AuDownloadCompleteEvent(AuCompleteHandle);
                    }
                }
            }
        }

        /// <summary>
        /// Yes starts the download and OK reports completion; any other result is ignored.
        /// </summary>
        public void AuDialogResult(DialogResult Result)
        {
            if (Result == DialogResult.Yes)
            {
                SetDialogProgress();

                // AppUrl already ends in "/", so the file name is appended directly.
                string DownloadFileUrl = AutoUpdateCloudUrl.AppUrl + JsonAuManifest.FileName;
                // A HEAD request with a 10-second timeout checks that the file is there before
                // anything is written.
                if (FileDownloader.CheckIfExist(DownloadFileUrl, 10000))
                {
                    // FileDownloader's events are static, so these handlers stay attached to the
                    // class, not to one download.
                    FileDownloader.OnDownloadComplete += FileDownloader_OnDownloadComplete;
                    FileDownloader.OnDownloadProgress += FileDownloader_OnDownloadProgress;
                    FileDownloader.DownloadFile(DownloadFileUrl, InstallerDownloadFile, 1000);
                }
                else
                {
                    AuCompleteHandle.FileDownloadState = false;
                    SetDialogNotAvailable("Update file could not be reached.\r\n\r\nPlease try again later.");
                }
            }

            if (Result == DialogResult.OK)
            {
                AuCompleteHandle.DialogResult = Result;
                AuDownloadCompleteEvent(AuCompleteHandle);
            }
        }

        private void FileDownloader_OnDownloadProgress(DownloadProgressChangedEventArgs progress)
        {
            AuDownloadProgressEvent(progress.ProgressPercentage);
        }

        /// <summary>
        /// state is false when WebClient reported an error.
        /// </summary>
        private void FileDownloader_OnDownloadComplete(bool state)
        {
            if (state)
            {
                // The completion message is shown only if both the running executable and the
                // downloaded installer are found on disk.
                if (File.Exists(ExeCurrentDir) && File.Exists(InstallerDownloadFile))
                {
                    Message = "Update Download Complete.\r\n\r\nApplication will close\r\nto install update.";
                    SetDialogComplete(Message);
                }

                // Whether or not the message was shown, the result depends on the file existing
                // and its MD5 matching the manifest.
                AuCompleteHandle.FileDownloadState = CheckDownloadFile();
            }
            else
            {
                AuCompleteHandle.FileDownloadState = false;
                SetDialogNotAvailable("Update download failed.\r\n\r\nPlease try again later.");
            }
        }

        private bool CheckDownloadFile()
        {
            bool FileExists = File.Exists(InstallerDownloadFile);
            bool HashCheck = CheckManifestHash(InstallerDownloadHash);

            if (FileExists && HashCheck)
                return true;

            return false;
        }

        private bool CheckManifestHash(string Hash)
        {
            // GetMd5Hash returns lowercase hex without dashes and the comparison is
            // case-sensitive, so the manifest hash has to be in that form to match.
            if (Md5Hash.GetMd5Hash(InstallerDownloadFile) == Hash)
                return true;
            return false;
        }

        private bool CheckManifestVersions(Version RunningVer, Version DownloadedVer)
        {
            if (RunningVer.CompareTo(DownloadedVer) < 0)
                return true;
            return false;
        }

        /// <summary>
        /// True only when the executable's own hash differs from the given hash and the running
        /// version is lower.
        /// </summary>
        private bool CheckManifestVersions(string DownloadedHash, Version RunningVer, Version DownloadedVer)
        {
            if ((Md5Hash.GetMd5Hash(ExeCurrentDir) != DownloadedHash) && (RunningVer.CompareTo(DownloadedVer) < 0))
                return true;
            return false;
        }

        /// <summary>
        /// Dialog states differ only in their fields: this one asks Yes/No, SetDialogNotAvailable
        /// shows just OK, and SetDialogProgress shows only the progress grid.
        /// </summary>
        private void SetDialogAvailable(string Message)
        {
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

        private void SetDialogProgress()
        {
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

        private void SetDialogComplete(string Message)
        {
            // MessageBoxShow is not set here, so it keeps the enum's default value.
            AuDialogStatusEvent(new AuMessageBox
            {
                Height = 180,
                Message = Message,
                ButtonsYesNo = Visibility.Hidden,
                ButtonsOK = Visibility.Visible,
                GridProgress = Visibility.Hidden
            });
        }

        public event EventHandler<AuMessageBox> AuDialogStatus;

        protected virtual void AuDialogStatusEvent(AuMessageBox AuMsgBox)
        {
            AuDialogStatus?.Invoke(this, AuMsgBox);
        }

        public event EventHandler<int> AuDownloadProgress;

        protected virtual void AuDownloadProgressEvent(int Progress)
        {
            AuDownloadProgress?.Invoke(this, Progress);
        }

        /// <summary>
        /// Raised only for an OK answer or a silent automatic check; a finished download alone only
        /// updates the handle and the dialog.
        /// </summary>
        public event EventHandler<AuCompleteEventHandle> AuDownloadComplete;

        protected virtual void AuDownloadCompleteEvent(AuCompleteEventHandle handle)
        {
            AuDownloadComplete?.Invoke(this, handle);
        }
    }

    /// <summary>
    /// Setters are internal, so hosts can read the outcome but only this assembly fills it in.
    /// </summary>
    public class AuCompleteEventHandle
    {
        public bool FileDownloadState { get; internal set; }
        public DialogResult DialogResult { get; internal set; }
    }

    public class AuMessageBox
    {
        public int Height { get; internal set; }
        public AuShowMsgBox MessageBoxShow { get; internal set; }
        public string Message { get; internal set; } = string.Empty;
        public Visibility ButtonsYesNo { get; internal set; } = Visibility.Hidden;
        public Visibility ButtonsOK { get; internal set; } = Visibility.Hidden;
        public Visibility GridProgress { get; internal set; } = Visibility.Hidden;
    }

    /// <summary>
    /// Holds the manifest URL and the base URL that installer file names are appended to.
    /// </summary>
    internal class AuManifestUrl
    {
        internal virtual AuManifestUrl AppUpdateUrl() => new AuManifestUrl();
        public string ManifestUrl { get; set; } = string.Empty;
        public string AppUrl { get; set; } = string.Empty;
    }

    /// <summary>
    /// Filled by Json.NET from the manifest by property name.
    /// </summary>
    internal class JsonAuManifest
    {
        public string DeviceName { get; set; }
        public Version FileVersion { get; set; }
        public string Md5Hash { get; set; }
        public string FileName { get; set; }
    }

    internal class FileDownloader : AuManifestUrl
    {
        private readonly string _url;
        private readonly string _fullPathWhereToSave;

        public static event DownloadProgress OnDownloadProgress;
        public static event DownloadComplete OnDownloadComplete;

        /// <summary>
        /// Both null and empty strings are rejected with ArgumentNullException.
        /// </summary>
        public FileDownloader(string url, string fullPathWhereToSave)
        {
            if (string.IsNullOrEmpty(url))
                throw new ArgumentNullException("url");

            if (string.IsNullOrEmpty(fullPathWhereToSave))
                throw new ArgumentNullException("fullPathWhereToSave");

            this._url = url;
            this._fullPathWhereToSave = fullPathWhereToSave;
        }

        /// <summary>
        /// Only a 200 response counts. HttpWebRequest throws for error statuses and timeouts, and
        /// any exception yields false. The response is closed in finally on every path.
        /// </summary>
        public static bool CheckIfExist(string url, int timeout)
        {
            HttpWebResponse response = null;
            var request = (HttpWebRequest)WebRequest.Create(new Uri(url));
            request.Method = "HEAD";
            request.Timeout = timeout;

            bool checkIt;

            try
            {
                response = (HttpWebResponse)request.GetResponse();
                checkIt = (response.StatusCode == HttpStatusCode.OK);
            }
            catch
            {
                checkIt = false;
            }
            finally
            {
                if (response != null) response.Close();
            }

            return checkIt;
        }

        /// <summary>
        /// On any failure the user sees a message box, Manifest is set to null, and the method
        /// returns false, so callers only need to test the return value.
        /// </summary>
        public static bool UceManifest(out JsonAuManifest Manifest, string URL)
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(new Uri(URL));
                request.Method = "GET";
                var response = (HttpWebResponse)request.GetResponse();
                var reader = new StreamReader(response.GetResponseStream());
                var json = reader.ReadToEnd();
                response.Close();
                response.Dispose();

                Manifest = JsonConvert.DeserializeObject<JsonAuManifest>(json);
                return true;
            }
            catch (WebException we)
            {
                Console.WriteLine(we.Message);
                MessageBox.Show("Check for update failed\r\n\r\nReason: " + we.Message, "Application Update", MessageBoxButtons.OK, MessageBoxIcon.Information);
                Manifest = null;
                return false;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                MessageBox.Show("Check for update failed\r\n\r\nReason: " + ex.Message, "Application Update", MessageBoxButtons.OK, MessageBoxIcon.Information);
                Manifest = null;
                return false;
            }
        }

        /// <summary>
        /// Spaces are removed and the name lower-cased, and a built-in base is used when
        /// AutoUpdateUrl is null or empty. For example, "My App" with base B gives
        /// B/myapp/UpdateManifest.json and B/myapp/.
        /// </summary>
        public static AuManifestUrl GetManifestUrl(string ApplicationName, string AutoUpdateUrl)
        {
            string AuAppName = ApplicationName.Replace(" ", string.Empty).ToLower();
            string accAppUrl = string.Empty;

            if (!String.IsNullOrEmpty(AutoUpdateUrl))
            {
                accAppUrl = AutoUpdateUrl;
            }
            else
            {
                accAppUrl = "https://updates.example/online_help_web_files_public";
            }

            return new AuManifestUrl
            {
                ManifestUrl = accAppUrl
                + "/" + AuAppName + "/" + @"UpdateManifest.json",
                AppUrl = accAppUrl + "/" + AuAppName + "/"
            };
        }

        /// <summary>
        /// Creates the target folder and deletes any existing file first, then returns while the
        /// download runs asynchronously. An exception here is only written to the console, and no
        /// completion event follows.
        /// </summary>
        public void StartDownload(int timeout)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(this._fullPathWhereToSave));

                FileInfo fi = new FileInfo(this._fullPathWhereToSave);
                if (fi.Exists)
                    fi.Delete();

                WebClient Client = new WebClient();
                Client.DownloadFileCompleted += new AsyncCompletedEventHandler(WebClientDownloadCompleted);
                Client.DownloadProgressChanged += new DownloadProgressChangedEventHandler(WebClientDownloadProgressChanged);
                Console.WriteLine("Downloading file:");
                Client.DownloadFileAsync(new Uri(this._url), this._fullPathWhereToSave);
                Client.Dispose();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Was not able to download file!");
                Console.Write(ex);
            }
        }

        /// <summary>
        /// Relays WebClient progress to the static OnDownloadProgress event, which AutoUpdate turns
        /// into a percentage.
        /// </summary>
        public void WebClientDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            OnDownloadProgress(e);
            Console.Write("\r     -->    {0}%.", e.ProgressPercentage);
        }

        /// <summary>
        /// Reports true only when WebClient gave no error.
        /// </summary>
        private void WebClientDownloadCompleted(object sender, AsyncCompletedEventArgs args)
        {
            bool Result = false;
            if (args.Error != null)
            {
                Console.Write(args.Error.ToString());
                Result = false;
            }
            else
            {
                Console.WriteLine("" + Environment.NewLine + "Download finished!");
                Result = true;
            }

            OnDownloadComplete(Result);
        }

        /// <summary>
        /// Builds a one-off downloader and starts it; results arrive only through the static
        /// events.
        /// </summary>
        public static void DownloadFile(string url, string fullPathWhereToSave, int timeoutInMilliSec)
        {
            new FileDownloader(url, fullPathWhereToSave).StartDownload(timeoutInMilliSec);
        }
    }

    public static class Md5Hash
    {
        /// <summary>
        /// Returns the file's MD5 as 32 lowercase hex characters, or an empty string if the file
        /// can't be read.
        /// </summary>
        public static string GetMd5Hash(string Filename)
        {
            try
            {
                using (var md5 = System.Security.Cryptography.MD5.Create())
                {
                    using (var stream = File.OpenRead(Filename))
                    {
                        return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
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
}
