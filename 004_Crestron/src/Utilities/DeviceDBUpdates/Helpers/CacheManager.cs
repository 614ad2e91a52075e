using System;
using System.Linq;

namespace Crestron.Utilities.DeviceDBUpdates.Helpers
{
    /// <summary>
    /// Provides methods to manage caching.
    /// </summary>
    public class CacheManager
    {
        /// <summary>
        /// Gets the modelType from cache.
        /// </summary>
        /// <param name="modelType">The models of device model to which settings are to be fetched.</param>
        /// <returns>Returns the NullableSettings for a particular model for the device.</returns>
        public static NullableSettings GetModelTypeByName(IDocDB docDB, string modelType)
        {
            // The key embeds the raw model type, so null and empty share one entry. The database
            // query runs only on a cache miss.
            string cacheId = $"devicedb-DeviceModelTypes-NullableSettings-'{modelType}'";

            NullableSettings result = CacheProvider.CacheService("StaticCacheConnectionString").GetOrAddValue(cacheId, () =>
                                                    {
                                                        // Only NullableTargetObjects is projected. The first
                                                        // row is used, or null when no model document
                                                        // matches.
                                                        var results = docDB.Get<NullableSettings>("DeviceModelTypes", $"select c.NullableSettings.NullableTargetObjects from c where c.id='{EscapeQueryValue(modelType)}'");
                                                        var value = results.ToList().FirstOrDefault();
                                                        return value;
                                                    });
            return result;
        }

        /// <summary>
        /// Escapes a value for use inside a quoted query string literal.
        /// </summary>
        /// <param name="value">The value to escape.</param>
        /// <returns>The escaped value.</returns>
        private static string EscapeQueryValue(string value)
        {
            // Backslashes are escaped before quotes so the added escape characters are not
            // doubled, e.g. a'b becomes a\'b. Null becomes empty.
            return (value ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
        }
    }
}
