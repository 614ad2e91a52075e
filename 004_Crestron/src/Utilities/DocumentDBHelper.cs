/*
 * Builds the failover settings for the current environment from every entry returned by a
 * select-all query on FailOverConfiguration.
 */
using System;
using System.Linq;
using microservice_configManagerLib;

namespace Crestron.Utilities {
	public class DocumentDBHelper {
		public static FailOverConfigs GetFailOverConfigurations(IDocDB configurationDocDb, IConfigManager configManager, ILog log) {
			try {
				string currentEnvironment = configManager["Environment"];
				if (string.IsNullOrEmpty(currentEnvironment)) {
					throw new ArgumentNullException("currentEnvironment");
				}
				var configurations = configurationDocDb.Get<FailOverConfigs.FailOverConfig>("FailOverConfiguration", "select * from c").ToList();
				var failOverConfigurations = new FailOverConfigs(currentEnvironment, configurations);
				return failOverConfigurations;
			}
			catch (Exception e) {
				log.WriteException(e);
				return null;
			}
		}
	}
}
