using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Crestron.Utilities.Helpers
{
    /// <summary>
    /// Determines whether two <see cref="JConstructor"/> instances have equal constructors and equal parameters 
    /// sequentially ordered by position. 
    /// </summary>
    internal class JConstructorComparer : JContainerOrderedComparerBase<JConstructor>
    {
        protected override int CompareDerived(JConstructor x, JConstructor y)
        {
            int result;

            // The constructor name decides first, and parameters are compared position by position
            // only when names match.
            if ((result = x.Name.CompareTo(y.Name)) != 0) return result;

            if ((result = CompareItemsInOrder(x, y)) != 0) return result;

            return 0;
        }
    }
}
