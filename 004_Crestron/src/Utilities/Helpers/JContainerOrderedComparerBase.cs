using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Crestron.Utilities.Helpers
{
    /// <summary>
    /// Determines whether two <see cref="JContainer"/> instances have equal collections of 
    /// <see cref="JToken"/> items sequentially ordered by position. 
    /// </summary>
    internal abstract class JContainerOrderedComparerBase<TJToken> : JTokenComparerBase<TJToken>
        where TJToken : JContainer
    {
        /// <summary>
        /// Compares items pairwise up to the shorter length and the first nonzero result wins, so
        /// [1,2] against [1,3] is decided by the second item.
        /// </summary>
        protected int CompareItemsInOrder(TJToken x, TJToken y)
        {
            int result;

            for (int i = 0, count = Math.Min(x.Count, y.Count); i < count; i++)
            {
                if ((result = Owner.Compare(x[i], y[i])) != 0) return result;
            }

            // When the shared prefix matches, the shorter container sorts first, e.g. [1] before
            // [1,2].
            if ((result = x.Count.CompareTo(y.Count)) != 0) return result;

            return 0;
        }
    }
}
