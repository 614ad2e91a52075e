/*
 * Event data carrying one flag telling handlers whether work is in progress, set at construction.
 */
using System;

namespace FlexInfoTool
{
    public class ProgressEventArgs : EventArgs
    {
        public bool InProgress
        {
            get;
            set;
        }

        public ProgressEventArgs(bool InProgress)
        {
            this.InProgress = InProgress;
        }
    }
}
