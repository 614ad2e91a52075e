namespace Crestron.Component.Models
{
    /// <summary>
    /// Defines five routing modes numbered 0 to 4; AirMediaOnly (2) and AirmediaOnly (3) are
    /// separate values.
    /// </summary>
    public enum RoutingMode { Auto, AutoWithPriority, AirMediaOnly, AirmediaOnly, Wired}
}
