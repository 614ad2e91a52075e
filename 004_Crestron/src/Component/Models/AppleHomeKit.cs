/*
 * HomeKit setup code and enable flag, nested under AppleServices.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Crestron.Component.Models
{
    public class AppleHomeKit
    {
        public string SetupCode { get; set; }

        public bool? IsEnabled { get; set; }
    }
}
