/*
 * Shape of the hidden-settings data read per device model: for each target object, rules that hide
 * listed settings when a dependent property has a given value.
 */
using System.Collections.Generic;

namespace Crestron.Utilities
{
    public class HiddenSettings
    {
        public List<HiddenTargetObjects> HiddenTargetObjects { get; set; }
    }

    public class HiddenTargetObjects
    {
        public string TargetObject { get; set; }
        public List<HiddenTargetObjectProperties> HiddenTargetObjectProperties { get; set; }
    }
    public class HiddenTargetObjectProperties
    {
        public string DependentProperty { get; set; }
        public string DependentValue { get; set; }
        public List<string> HideSettings { get; set; }
    }
}
