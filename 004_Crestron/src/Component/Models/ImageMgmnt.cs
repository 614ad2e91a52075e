using Crestron.Utilities.Models.ObjectComponents.ImageMgmnt;
using System.Collections.Generic;

namespace Crestron.Component.Models
{
    /// <summary>
    /// Represents the document type for ImageMgmnt.
    /// </summary>
    public class ImageMgmnt : DevicePropertyDocument
    {
        /// <summary>
        /// Private field, so it is not serialized. Note that UploadedImagesMemory is a string while
        /// MaxImagesMemory is a number, so comparing them needs parsing.
        /// </summary>
        private string CurrentVersion = "2.0.0";

        /// <summary>
        /// Gets total uploaded images.
        /// </summary>
        public long? UploadedImages { get; set; }

        /// <summary>
        /// Gets maximum images supported in device.
        /// </summary>
        public uint? MaxImages { get; set; }

        /// <summary>
        /// Gets total uploaded images size in MB.
        /// </summary>
        public string UploadedImagesMemory { get; set; }

        /// <summary>
        /// Gets maximum images size in MB.
        /// </summary>
        public uint? MaxImagesMemory { get; set; }

        /// <summary>
        /// Gets Local images.
        /// </summary>
        public Dictionary<string, LocalImageItem> LocalImages { get; set; }
    }
}
