/*
 * Defines three timeout modes; Disabled is 0 and so is the default.
 */
namespace Crestron.Component.Models.ZoomRoomSettings
{
    public enum TimeoutModes
    {
        Disabled,
        FlipToProject,
        FlipToMode,
    }
}
