/*
 * Looks up, for one current environment, the failover IoT Hub and Redis connection details in a
 * list of failover configs shaped for JSON deserialization. The constructor runs the same lookup
 * twice, once per config id, and copies the connection string and environment name of each match
 * into four properties. A property stays null when no config or environment matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Crestron.Utilities
{
    public class FailOverConfigs
    {
        public class FailOverConfig
        {
            [JsonProperty(PropertyName = "id")]
            public string Id { get; set; }
            public Environments[] Environments { get; set; }
        }

        public class Environments
        {
            public string EnvironmentName { get; set; }
            /// <summary>
            /// Only the first entry of this array is used by the lookup.
            /// </summary>
            public FailOverDetail[] value { get; set; }
        }

        public class FailOverDetail
        {
            public string FailOverEnvName { get; set; }
            public string FailOverConnectionString { get; set; }
        }

        private const string IoTFailOverConfigId = "failoverconfig";
        private const string RedisFailOverConfigId = "failoverRedisCacheConfig";

        /// <summary>
        /// Throws ArgumentNullException on the first lookup if the environment is null or empty, or
        /// the list is null or empty.
        /// </summary>
        public FailOverConfigs(string currentEnvironment, List<FailOverConfig> failOverConfigs)
        {
            var ioTHubFailOverConfigs = GetFailOverConnectionString(currentEnvironment, IoTFailOverConfigId,
                failOverConfigs);

            IoTHubFailOverConnectionString = ioTHubFailOverConfigs?.FailOverConnectionString;
            IoTHubFailOverEnvironmentName = ioTHubFailOverConfigs?.FailOverEnvName;

            var redisFailOverConfigs = GetFailOverConnectionString(currentEnvironment, RedisFailOverConfigId,
                failOverConfigs);

            RedisFailOverConnectionString = redisFailOverConfigs?.FailOverConnectionString;
            RedisFailOverEnvironmentName = redisFailOverConfigs?.FailOverEnvName;
        }

        public string IoTHubFailOverConnectionString { get; set; }

        public string IoTHubFailOverEnvironmentName { get; set; }

        public string RedisFailOverConnectionString { get; set; }

        public string RedisFailOverEnvironmentName { get; set; }


        /// <summary>
        /// Takes the first config whose id matches, then its first environment with a matching
        /// name, then that environment's first detail; ids and names compare case-insensitively, so
        /// "FailoverConfig" matches "failoverconfig". Returns null when any step finds nothing.
        /// </summary>
        private FailOverDetail GetFailOverConnectionString(string currentEnvironment, string configTypeId,
            List<FailOverConfig> failOverConfigs)
        {
            if (String.IsNullOrEmpty(currentEnvironment))
                throw new ArgumentNullException(nameof(currentEnvironment));
            if (String.IsNullOrEmpty(configTypeId))
                throw new ArgumentNullException(nameof(configTypeId));
            // An empty list is rejected the same way as a null one.
            if (failOverConfigs == null || !failOverConfigs.Any())
                throw new ArgumentNullException(nameof(failOverConfigs));

            var failOverConfig = failOverConfigs.FirstOrDefault(f => f.Id.Equals(configTypeId, StringComparison.OrdinalIgnoreCase));

            return failOverConfig?.Environments.FirstOrDefault(e => e.EnvironmentName.Equals(currentEnvironment, StringComparison.OrdinalIgnoreCase))?.value.FirstOrDefault();
        }
    }
}
