/*
 * Defines three layout positions; Bottom is 0 and so is the default value.
 */
namespace Crestron.Component.Models
{
    public enum ConnectionDetailsLayout
    {
        Bottom,
        Right,
        Left,
    }
    
}
