/*
 * Static slots for config, logger and option-group database, each null until assigned.
 */
using Crestron.Utilities;
using microservice_configManagerLib;

namespace Crestron.Utilities
{
    public class OptionGroupDIResolver
    {
        public static IConfigManager Config { get; set; }
        public static ILog Log { get; set; }

        public static IDocDB OptionGroupDB { get; set; }
    }
}
