/*
 * Orders two JSON arrays element by element through the owning comparer, then by length, so arrays
 * holding the same items in different order compare unequal.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Crestron.Utilities.Helpers
{
    internal class JArrayComparer : JContainerOrderedComparerBase<JArray>
    {
        /// <summary>
        /// Compares arrays between 2 JTokens
        /// </summary>
        protected override int CompareDerived(JArray x, JArray y)
        {
            int result;

            if ((result = CompareItemsInOrder(x, y)) != 0) return result;

            return 0;
        }
    }
}
