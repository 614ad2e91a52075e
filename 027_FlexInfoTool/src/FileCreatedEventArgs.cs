/*
 * Event data holding one uploader file, supplied at construction and replaceable through its
 * setter.
 */
using System;

namespace FlexInfoTool
{
    public class FileCreatedEventArgs : EventArgs
    {
        public UploaderFile File
        {
            get;
            set;
        }
        public FileCreatedEventArgs(UploaderFile File)
        {
            this.File = File;
        }
    }
}
