/*
 * Records which USB-to-PoE adapter serial connected and when, so that callers can check how old
 * the connection is in milliseconds.
 */
using Obrotec.Device.Discovery;

namespace RalroTia.Models;

public record ConnectedUsbToPoe(string Serial, DateTime Connected)
{
    public static readonly ConnectedUsbToPoe None = new ConnectedUsbToPoe(string.Empty, DateTime.SpecifyKind(DateTime.MinValue, DateTimeKind.Utc));

    public static ConnectedUsbToPoe Create(string serial)
    {
        if (string.IsNullOrWhiteSpace(serial))
            throw new ArgumentNullException(nameof(serial));
        return new ConnectedUsbToPoe(serial, DateTime.UtcNow);
    }

    /// <summary>
    /// None has the same ticks as MinValue, and == ignores Kind, so None's age is long.MaxValue.
    /// </summary>
    public long MillisecondAge => Connected == DateTime.MinValue ? long.MaxValue : (long)(DateTime.UtcNow-Connected).TotalMilliseconds;
}
