/*
 * Gives callers one place to get the group and account search services. Both configs are built in
 * the constructor from RoomServicesDIResolver's Config and Log, and each service is created on the
 * first property read and reused after that.
 */
namespace Crestron.Utilities.XIORoomServices.Helpers
{
	#region NameSpaces

	#endregion NameSpaces

	public class SearchServiceHelper
	{
		private GroupSearchService _groupSearchService;
		private GroupSearchServiceConfig _groupSearchServiceConfig;

		private AccountServicesSearchService _accountServicesSearchService;
		private AccountServicesSearchServiceConfig _accountServicesSearchServiceConfig;

		public SearchServiceHelper()
		{
			_groupSearchServiceConfig = new GroupSearchServiceConfig(RoomServicesDIResolver.Config, RoomServicesDIResolver.Log);
			_accountServicesSearchServiceConfig = new AccountServicesSearchServiceConfig(RoomServicesDIResolver.Config, RoomServicesDIResolver.Log);
		}

		public GroupSearchService GroupSearchService
		{
			get
			{
				// The service is built from the config made in the constructor, so settings that
				// config has already read are reused rather than fetched again.
				return _groupSearchService ?? (_groupSearchService = new GroupSearchService(_groupSearchServiceConfig, RoomServicesDIResolver.Log));
			}
		}

		public AccountServicesSearchService AccountServicesSearchService
		{
			get
			{
				return _accountServicesSearchService ?? (_accountServicesSearchService = new AccountServicesSearchService(_accountServicesSearchServiceConfig, RoomServicesDIResolver.Log));
			}
		}
	}
}
