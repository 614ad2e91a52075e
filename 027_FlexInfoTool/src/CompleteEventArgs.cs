/*
 * Event data carrying one completion flag, set through the constructor and writable afterwards.
 */
using System;

namespace FlexInfoTool
{
    public class CompleteEventArgs : EventArgs
    {
        public bool IsComplete
        {
            get;
            set;
        }

        public CompleteEventArgs(bool IsComplete)
        {
            this.IsComplete = IsComplete;
        }
    }
}
