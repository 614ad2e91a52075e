/*
 * A hidden Windows Forms control registers its window handle as a clipboard format listener and
 * raises CBChanged on each clipboard update; pausing removes that registration and resuming adds
 * it back.
 */
using System;
using System.Runtime.InteropServices;
using System.Web.Configuration;
using System.Windows.Forms;

public class ClipboardObserver : Control
{
    [DllImport("User32.dll")]
    public static extern bool AddClipboardFormatListener(IntPtr hwnd);

    [DllImport("User32.dll")]
    public static extern bool RemoveClipboardFormatListener(IntPtr hwnd);


    public event Action<object, EventArgs> CBChanged;

    public ClipboardObserver()
    {
        this.Visible = false;
        // Reading Handle creates the window handle if needed, so the registration has a window to
        // deliver messages to.
        AddClipboardFormatListener(this.Handle);
    }

    protected override void WndProc(ref Message m)
    {
        switch (m.Msg)
        {
            // This is the clipboard-update message; it is handled here and not passed on to
            // base.WndProc.
            case 0x031D:
                this.CBChanged(this, EventArgs.Empty);
                break;

            default:
                base.WndProc(ref m);
                break;
        }
    }

    public void PauseObserver()
    {
        RemoveClipboardFormatListener(this.Handle);
    }
    public void ResumeObserver()
    {
        AddClipboardFormatListener(this.Handle);
    }
}
