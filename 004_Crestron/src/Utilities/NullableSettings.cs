/*
 * Holds per-model rules: for each target object, conditions in which a dependent JSON path equal
 * to a given text means the listed setting paths are cleared.
 */
using System.Collections.Generic;

namespace Crestron.Utilities
{
    public class NullableSettings
    {
        public List<NullableTargetObjects> NullableTargetObjects { get; set; }
    }

    public class NullableTargetObjects
    {
        public string TargetObject { get; set; }
        public List<NullableTargetObjectProperties> NullableTargetObjectProperties { get; set; }
    }

    public class NullableTargetObjectProperties
    {
        public string DependentProperty { get; set; }
        public string DependentValue { get; set; }
        public List<string> NullableSettings { get; set; }
    }
}
