/*
 * Lists the serial-number and subscription lookups, plus subscription activation changes.
 */
namespace FlexCare.SqlHelper
{
    public enum SqlRestSearchType { serialNo, serialNoAssy, subscriptionId, subscriptionDeactivate, subscriptionActivate }
}
