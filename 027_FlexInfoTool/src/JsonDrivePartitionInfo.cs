/*
 * Describes one drive partition; sizes are kept as strings, so their unit and format are whatever
 * the caller put in.
 */
namespace FlexInfoTool
{
    public class JsonDrivePartitionInfo
    {
        public string Name { get; set; }

        public string VolumeLabel { get; set; }

        public string DriveFormat { get; set; }

        public string TotalSize { get; set; }

        public string AvailableFreeSize { get; set; }

        public string TotalFreeSize { get; set; }
    }
}
