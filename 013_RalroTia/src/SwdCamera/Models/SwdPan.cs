using System.ComponentModel.DataAnnotations;
using System.Globalization;

namespace RalroTia.SwdCamera.Models;

/// <summary>
/// Webcam pan in degrees, as the virtual camera driver exposes it.
/// </summary>
public record struct SwdPan(
   [Range(SwdPan.MinValue, SwdPan.MaxValue)] int Value = SwdPan.DefaultValue)
{
   private const int DefaultValue = 0;
   private const int MinValue = -180;
   private const int MaxValue = 180;

   public static readonly SwdPan Default = new SwdPan(DefaultValue);
   public static readonly SwdPan Min = new SwdPan(MinValue);
   public static readonly SwdPan Max = new SwdPan(MaxValue);

   public SwdPan(double value)
      : this((int)Math.Round(value))
   {
   }

   public override string ToString()
   {
      return Value.ToString(CultureInfo.InvariantCulture);
   }
}
