using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Crestron.Utilities.Helpers
{
    /// <summary>
    /// Orders two <see cref="JToken"/> instances by token type first and then by content, handing
    /// each kind of token to its own comparer (JValueComparer, JPropertyComparer, JArrayComparer,
    /// JObjectComparer, JConstructorComparer). A result of 0 means the tokens are equal.
    /// The per-kind comparers use their owning comparer for nested tokens and for the
    /// case-sensitive paths.
    /// </summary>
    public class JTokenComparer : IComparer<JToken>
    {
        private readonly IComparer<JToken> valueComparer, propertyComparer, arrayComparer, objectComparer, constructorComparer;

        /// <summary>
        /// Paths (JToken.Path) whose string values are compared with case; all others ignore case.
        /// </summary>
        public readonly ICollection<string> caseSensitivePropertyPaths;

        public JTokenComparer(ICollection<string> caseSensitivePaths)
        {
            caseSensitivePropertyPaths = caseSensitivePaths ?? new HashSet<string>();
            valueComparer = new JValueComparer { Owner = this };
            propertyComparer = new JPropertyComparer { Owner = this };
            arrayComparer = new JArrayComparer { Owner = this };
            objectComparer = new JObjectComparer { Owner = this };
            constructorComparer = new JConstructorComparer { Owner = this };
        }

        public int Compare(JToken x, JToken y)
        {
            if (ReferenceEquals(x, y)) return 0;
            if (x == null) return -1;
            if (y == null) return 1;

            int result;
            if ((result = x.Type.CompareTo(y.Type)) != 0) return result;

            switch (x)
            {
                case JValue _: return valueComparer.Compare(x, y);
                case JProperty _: return propertyComparer.Compare(x, y);
                case JArray _: return arrayComparer.Compare(x, y);
                case JObject _: return objectComparer.Compare(x, y);
                case JConstructor _: return constructorComparer.Compare(x, y);
                default: return 0;
            }
        }

        /// <summary>
        /// Same as <see cref="Compare(JToken, JToken)"/>; fieldName names the property being
        /// compared (callers pass the nearest property name).
        /// </summary>
        public int Compare(JToken x, JToken y, string fieldName)
        {
            return Compare(x, y);
        }
    }

    /// <summary>
    /// Base of the per-kind comparers: both tokens are of type <typeparamref name="TJToken"/>
    /// when <see cref="CompareDerived"/> is reached.
    /// </summary>
    internal abstract class JTokenComparerBase<TJToken> : IComparer<JToken>
        where TJToken : JToken
    {
        internal JTokenComparer Owner { get; set; }

        public int Compare(JToken x, JToken y)
        {
            if (ReferenceEquals(x, y)) return 0;
            if (x == null) return -1;
            if (y == null) return 1;

            return CompareDerived((TJToken)x, (TJToken)y);
        }

        protected abstract int CompareDerived(TJToken x, TJToken y);
    }
}
