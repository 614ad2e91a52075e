using System.ComponentModel.DataAnnotations;
using System.Globalization;

namespace RalroTia.SwdCamera.Models;

/// <summary>
/// Webcam tilt in degrees, as the virtual camera driver exposes it.
/// </summary>
public record struct SwdTilt(
   [Range(SwdTilt.MinValue, SwdTilt.MaxValue)] int Value = SwdTilt.DefaultValue)
{
   private const int DefaultValue = 0;
   private const int MinValue = -90;
   private const int MaxValue = 90;

   public static readonly SwdTilt Default = new SwdTilt(DefaultValue);
   public static readonly SwdTilt Min = new SwdTilt(MinValue);
   public static readonly SwdTilt Max = new SwdTilt(MaxValue);

   public SwdTilt(double value)
      : this((int)Math.Round(value))
   {
   }

   public override string ToString()
   {
      return Value.ToString(CultureInfo.InvariantCulture);
   }
}
