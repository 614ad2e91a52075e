/*
 * Icon management document holding a string-keyed dictionary of icon entries.
 */
using System;
using System.Collections.Generic;
using Crestron.Utilities;

namespace Crestron.Component.Models
{
    /// <summary>
    /// Represents the document type for IconMgmnt.
    /// </summary>
    public class IconMgmnt : DevicePropertyDocument
    {
        private string CurrentVersion = "2.0.0";

        /// <summary>
        /// Icons.
        /// </summary>
        public Dictionary<string, Icons> Icons { get; set; }
    }

    /// <summary>
    /// One icon entry: its type, file name, display name and a nullable favorite flag.
    /// </summary>
    public class Icons
    {
        public string Type { get; set; }

        public string Filename { get; set; }

        public string DisplayName { get; set; }

        public bool? IsFavorite { get; set; }
    }
}
