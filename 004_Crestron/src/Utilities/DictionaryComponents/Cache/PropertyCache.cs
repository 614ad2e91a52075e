using System.Collections.Generic;
using System.Reflection;

namespace Crestron.Utilities.DictionaryComponents.Cache
{
    /// <summary>
    /// Caches the public properties of type T
    /// </summary>
    /// <typeparam name="T">Type of the object to cache the public properties.</typeparam>
    public static class PropertyCache<T>
    {
        /// <summary>
        /// Represents the public properties of type T.
        /// </summary>
        private static readonly System.Lazy<IReadOnlyCollection<PropertyInfo>> propertyInfos = new System.Lazy<IReadOnlyCollection<PropertyInfo>>(() => typeof(T).GetProperties());

        /// <summary>
        /// Gets the public properties of the current type.
        /// </summary>
        public static IReadOnlyCollection<PropertyInfo> PublicProperties
        {
            // The first read runs the reflection once per closed type T; Lazy's default mode is
            // thread-safe, so concurrent first reads share one result.
            get => propertyInfos.Value;
        }
    }
}
