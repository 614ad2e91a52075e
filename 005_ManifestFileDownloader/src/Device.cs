/*
 * Holds one entry of the update manifest as read from JSON: a device model and its files, each
 * with a file URL, a hash URL and a type.
 */
namespace ManifestFileDownloader
{
    public class Device
    {
        public string DeviceModel { get; set; }
        public FilesToUpdate[] filesToUpdate { get; set; }
        public Device()
        {
            filesToUpdate = new FilesToUpdate[1];
        }
    }

    public class FilesToUpdate
    {
        public string FileUrl { get; set; }
        public string FileHashUrl { get; set; }
        public string FileType { get; set; }

        public FilesToUpdate()
        {
            //we do not need a constructor...
        }

    }
}
