/*
 * Defines alert states Active (0, the default) and Resolved (1).
 */
namespace Crestron.Component.Models
{
    public enum AlertStatusType
    {
        Active,
        Resolved
    }
}
