/*
 * Data shapes for an update manifest: a controller host name, a device model and a list of files,
 * each with two URLs and a type.
 */
using System.Collections.Generic;

namespace Crestron.UtsSlaveMgr
{
    public class FilesToUpdate
    {
        public string FileUrl { get; set; }
        public string FileHashUrl { get; set; }
        public string FileType { get; set; }
    }

    public class ManifestRootObject
    {

        public string ControllerHostName { get; set; }
        public string DeviceModel { get; set; }
        /// <summary>
        /// Null until assigned, since nothing here creates the list.
        /// </summary>
        public List<FilesToUpdate> FilesToUpdate { get; set; }
    }
}
