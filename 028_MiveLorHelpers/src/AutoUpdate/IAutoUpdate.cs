using System;
using System.Windows.Forms;

namespace MiveLor.Helpers.AutoUpdate
{
    public enum AuCheckMethod
    {
        Auto,
        Manual
    }

    public enum AuShowMsgBox
    {
        None,
        Show,
        ShowDialog
    }

    public enum AutoUpdateEnable
    {
        Disabled,
        Enabled
    }

    public interface IAutoUpdate
    {
        event EventHandler<AuMessageBox> AuDialogStatus;
        event EventHandler<int> AuDownloadProgress;
        event EventHandler<AuCompleteEventHandle> AuDownloadComplete;

        string InstallerDownloadFile { get; }

        void GetManifest(Version RunningVersion, AuCheckMethod CheckMethod, AppDomain ApplicationDomain, string AutoUpdateUrl);
        void AuDialogResult(DialogResult Result);
    }
}
