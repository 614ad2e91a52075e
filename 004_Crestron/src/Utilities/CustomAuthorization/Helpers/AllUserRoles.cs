/*
 * Enumerates twelve role names numbered 0 to 11 in declared order; PartnerStandardUser is 0, so an
 * unset value reads as that role.
 */
namespace Crestron.Utilities.CustomAuthorization.Helpers
{
    public enum AllUserRoles
    {
        PartnerStandardUser,
        PartnerAdmin,
        Hidden,
        Viewer,
        Tech,
        Administrator,
        PlainOldUser,
        GlobalAdministrator,
        IntegratorUser,
        IntegratorAdmin,
        CrestronSupport,
        CrestronManager
    }
}
