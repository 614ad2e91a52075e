/*
 * Defines success (0) and failure (1); the lowercase names appear unchanged in ToString output.
 */
namespace Crestron.Component.Models
{
    public enum EnumResult
    {
        success,
        failure
    }
}
