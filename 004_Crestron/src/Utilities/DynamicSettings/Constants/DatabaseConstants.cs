/*
 * Collection names for dynamic settings: one in the configuration database, and one in the
 * transactional database for per-machine feedback documents.
 */
namespace Crestron.Utilities.DynamicSettings.Constants
{
    public class DatabaseConstants
    {
        #region ConfigurationDatabase Collection Naming

        public const string DynamicSettingsCollection = "DynamicSettings";

        #endregion

        #region TransactionalDb Collection Naming

        public const string DynamicSettingsFeedbackCollection = "DynamicSettingsFeedback";

        #endregion
    }
}
