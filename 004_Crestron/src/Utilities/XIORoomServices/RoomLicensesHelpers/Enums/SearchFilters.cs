/*
 * Defines search filter kinds; values 2 to 4 share their names with the RoomServices members.
 */
namespace Crestron.Utilities.XIORoomServices.RoomLicensesHelpers.Enums
{
    public enum SearchFilters
    {
        RoomName,
        RoomLocation,
        EndpointManagement,
        SupportService,
        WorkplaceAnalytics,
        RoomHierarchy,
        All,
        DateRange
    }

}
