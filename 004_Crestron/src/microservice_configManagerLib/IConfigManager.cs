/*
 * Exposes application settings as a string map plus a read-only indexer by key.
 */
using System.Collections.Generic;

namespace microservice_configManagerLib
{
    public interface IConfigManager
    {
        Dictionary<string, string> AppSettings { get; set; }

        string this[string key] { get; }
    }
}
