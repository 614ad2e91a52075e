/*
 * Defines three room services, EndpointManagement through WorkplaceAnalytics, numbered 0 to 2.
 */
namespace Crestron.Utilities.Models.Account
{
    public enum RoomServices
    {
        EndpointManagement,
        SupportService,
        WorkplaceAnalytics
    }   
}
