/*
 * Defines device property documents for the UI projects on a device. Mobility and web browser
 * projects are each kept as a generic dictionary of entries holding file name, install time and
 * file hash. Each of those documents pairs its dictionary with a ProjectsCurrentKeys list and
 * fields for a downloaded file and its path. UiUserProject describes a single project with its
 * compile and install times.
 */
using Crestron.Utilities;
using System.Collections.Generic;

namespace Crestron.Component.Models
{
    /// <summary>
    /// Mobility projects installed on the device.
    /// </summary>
    [DatabaseDocument]
    public class UiMobilityProjects : DevicePropertyDocument
    {
        /// <summary>
        /// A plain key list held beside Projects; this class does nothing to keep it in step with
        /// the dictionary's keys.
        /// </summary>
        public List<string> ProjectsCurrentKeys { get; set; }

        public GenericDictionary<string, MobilityProjectObject> Projects { get; set; }

        public string DownloadedFile { get; set; }

        public string DownloadedFilePath { get; set; }
    }

    public class MobilityProjectObject : GenericDictionaryEntry
    {
        public string FileName { get; set; }

        public string InstalledOn { get; set; }

        public string ProjectFileHash { get; set; }
    }

    /// <summary>
    /// User project installed on the device.
    /// </summary>
    [DatabaseDocument]
    public class UiUserProject : DevicePropertyDocument
    {
        public string ProjectName { get; set; }

        public string CompiledOn { get; set; }

        public string InstalledOn { get; set; }

        public string ProjectFileHash { get; set; }
    }

    /// <summary>
    /// Web browser projects installed on the device.
    /// </summary>
    [DatabaseDocument]
    public class UiWebBrowserProjects : DevicePropertyDocument
    {
        /// <summary>
        /// Like the mobility document, the key list here is stored separately from Projects and is
        /// not synchronized by this class.
        /// </summary>
        public List<string> ProjectsCurrentKeys { get; set; }

        public GenericDictionary<string, WebBrowserProjectObject> Projects { get; set; }

        public string DownloadedFile { get; set; }

        public string DownloadedFilePath { get; set; }
    }

    public class WebBrowserProjectObject : GenericDictionaryEntry
    {
        public string FileName { get; set; }

        public string InstalledOn { get; set; }

        public string ProjectFileHash { get; set; }
    }
}
