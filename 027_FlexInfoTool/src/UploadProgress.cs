/*
 * Tracks how much of a file has been uploaded and reports it as a percentage. Each assignment to
 * Uploaded raises ProgressChanged with a percentage clamped to 0–100, and a snapshot of bytes with
 * the current time can be taken.
 */
using System;

namespace FlexInfoTool
{
    public class UploadProgressEventArgs : EventArgs
    {
        public int Percent;
        public UploadProgressEventArgs(int Percent)
        {
            // Clamps out-of-range input, so for example -5 becomes 0 and 130 becomes 100.
            if (Percent < 0)
            {
                this.Percent = 0;
            }
            else if (Percent > 100)
            {
                this.Percent = 100;
            }
            else
            {
                this.Percent = Percent;
            }
        }
    }

    public class UploadProgress
    {
        public long Filesize { get; set; }
        private long _Uploaded;
        public long Uploaded
        {
            get { return _Uploaded; }
            set
            {
                _Uploaded = value;
                // Multiplies before dividing, in long, to keep precision: 250 of 1000 bytes gives
                // 25000 / 1000 = 25. Integer division truncates, so 999 of 1000 gives 99.
                ProgressChanged(this, new UploadProgressEventArgs((int)(Uploaded * 100 / Filesize)));
            }
        }

        /// <summary>
        /// The empty default delegate lets the setter invoke the event without a null check.
        /// </summary>
        public event EventHandler<UploadProgressEventArgs> ProgressChanged = delegate { };

        public UploadProgressTimestamp GetUploadProgressTimestamp() => new UploadProgressTimestamp(DateTime.Now, Uploaded);
    }
    public struct UploadProgressTimestamp
    {
        public DateTime Timestamp;
        public long BytesUploaded;

        public UploadProgressTimestamp(DateTime Timestamp, long BytesUploaded)
        {
            this.Timestamp = Timestamp;
            this.BytesUploaded = BytesUploaded;
        }
    }
}
