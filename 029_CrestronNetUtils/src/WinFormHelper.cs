using System;
using System.Windows.Forms;
using System.Drawing;

namespace Crestron.Net.Utils
{
    public static class WinFormHelper
    {
        // The following is a bit of a workaround that is needed when using .NET Visual Studio and have checked the option for:
        // HKLM\SOFTWARE\MICROSOFT\NET Framework Setup\NDP\CURRENT\OnlyUseLatestCLR=1
        // We need to manually resize the Form to get the computer scaling factor, which should maybe match the registry and not need to be checked.
        // This looks at the DPI set in the UI, but doesn't actually set everything.  Turns off scaling.
        // This is only needed in Microsoft's .NET Visual Studio
        public static void ScaleForm(Form winForm)
        {
            // 96 DPI is the 100% baseline. For example, 144 DPI gives a scale of 1.5.
            float dpiX = 96f;
            float dpiY = 96f;
            // Created outside the try block, so a failure here propagates to the caller.
            Graphics g = winForm.CreateGraphics();
            try
            {
                dpiX = g.DpiX;
                dpiY = g.DpiY;
                DbgTrace.TraceAlways("DPI x={0}, y={1}", dpiX, dpiY);

                SizeF scale = new SizeF(dpiX / 96f, dpiY / 96f);
                winForm.Scale(scale);
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Exception in , err={0}", ex.Message);

            }
            finally
            {
                g.Dispose();

            }
        }

        public static void ScaleFormBackTo100Percent(Form winForm)
        {
            float dpiX = 96f;
            float dpiY = 96f;
            Graphics g = winForm.CreateGraphics();
            try
            {
                dpiX = g.DpiX;
                dpiY = g.DpiY;

                // Inverse of ScaleForm. For example, 144 DPI gives about 0.667.
                SizeF scale = new SizeF(96f/dpiX, 96f/dpiY);
                winForm.Scale(scale);
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Exception in , err={0}", ex.Message);

            }
            finally
            {
                g.Dispose();

            }


         
        }


        public static class ForceAspectRatio
        {
            public const bool GROW = true;
            public const bool SHRINK = false;
        }

        /// <summary>
        /// headerSize is excluded from the ratio. SHRINK trims the longer side and GROW extends the
        /// shorter one.
        /// </summary>
        public static void ForceFormAspectRatio(Form winForm, float aspectRatio, bool growOrShrink = ForceAspectRatio.SHRINK, int headerSize = 0)
        {
            // Set Aspect ratio so we don't clip the image.
            if (winForm.Width > aspectRatio * (winForm.Height - headerSize) ^ growOrShrink)
            {
                winForm.Width = (int)(aspectRatio * (winForm.Height - headerSize));
            }
            else
            {
                winForm.Height = (int)(winForm.Width / aspectRatio) + headerSize;
            }
        }
    }
}
