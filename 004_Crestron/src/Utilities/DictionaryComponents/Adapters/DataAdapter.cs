/*
 * Factory that builds a new DocumentDB-backed data provider for the named database on each call,
 * passing config and log through.
 */
namespace Crestron.Utilities.DictionaryComponents.Adapters
{
    using Crestron.Utilities.DictionaryComponents.Interfaces;

    public class DataAdapter
    {
        static IDataProvider _dataProvider;
        public static IDataProvider DataProvider(string dbName, microservice_configManagerLib.IConfigManager config, ILog log)
        {
            return new DocumentDBProvider(dbName, config, log);
        }
    }
}
