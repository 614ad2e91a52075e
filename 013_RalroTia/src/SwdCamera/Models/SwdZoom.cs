/*
 * Holds a camera zoom value meant to lie between 0 and 255, and prints it in invariant culture.
 */
using System.ComponentModel.DataAnnotations;
using System.Globalization;

namespace RalroTia.SwdCamera.Models;

public record struct SwdZoom(
   [Range(SwdZoom.MinValue, SwdZoom.MaxValue)] int Value = SwdZoom.DefaultValue)
{
   private const int DefaultValue = 0;
   private const int MinValue = 0;
   private const int MaxValue = 0xff;

   public static readonly SwdZoom Default = new SwdZoom(DefaultValue);
   public static readonly SwdZoom Min = new SwdZoom(MinValue);
   public static readonly SwdZoom Max = new SwdZoom(MaxValue);

   /// <summary>
   /// Uses Math.Round's default round-half-to-even rule, so 2.5 becomes 2 and 3.5 becomes 4. The
   /// Range bound is enforced only by validators, not by this constructor.
   /// </summary>
   public SwdZoom(double value)
      : this((int)Math.Round(value))
   {
   }

   public override string ToString()
   {
      return Value.ToString(CultureInfo.InvariantCulture);
   }
}
