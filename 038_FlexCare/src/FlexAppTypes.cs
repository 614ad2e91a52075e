using System.Windows;

namespace FlexCare
{
    // Edit Operations
    public enum DeviceEditorResult { Cancel, Replace, Delete, Add };

}

namespace FlexCare.Helpers
{
    // BT Discovery Mode - Default = Auto
    public enum DisplayDiscoveryType { Auto, Manual };
}
