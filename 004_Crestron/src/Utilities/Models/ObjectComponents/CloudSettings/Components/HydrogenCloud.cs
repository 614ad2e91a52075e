/*
 * Optional enable flag for HydrogenCloud; null means unset.
 */
namespace Crestron.Utilities.Models.ObjectComponents.CloudSettings.Components
{
    public class HydrogenCloud
    {
        public bool? IsEnabled { get; set; }
    }
}
