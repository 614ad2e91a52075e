/*
 * Plain data shapes for room-license work. They cover search filters for an account's licenses and
 * rooms, requests to change or remove licenses for one room or in bulk, and per-room results that
 * list each license type with its expiry. RoomLicensesRequest, BulkUpdateRoomLicensesRequest and
 * BulkRemoveRoomLicensesRequest all inherit RoomOperation from RoomActions. The classes hold no
 * logic, and nullable value properties let a caller leave a date, page or flag unset.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Security.Cryptography;

namespace Crestron.Utilities.XIORoomServices.RoomLicensesHelpers.Models
{

    /// <summary>
    /// Filters and paging for listing an account's licenses. The expiry is held both as a nullable
    /// DateTime and as a separate string.
    /// </summary>
    public class AccountServicesSearch
    {
        public Guid AccountId { get; set; }
        public DateTime? ExpirationDate { get; set; }
        public string FormattedExpirationDate { get; set; }
        public string LicenseType { get; set; }
        public int? PageNo { get; set; }
        public int? PageSize { get; set; }
        public string SearchCriteria { get; set; }
        public string SortBy { get; set; }
        public string SortOrder { get; set; }
        public string RoomIds { get; set; }
        public string Status { get; set; }
        public bool? GetOnlyActiveLicenses { get; set; }
        public string FromDate { get; set; }
        public string ToDate { get; set; }
    }

    /// <summary>
    /// Base of the license request types. RoomOperation is a free string, so nothing here limits
    /// which operations are accepted.
    /// </summary>
    public class RoomActions
    {
        public string RoomOperation { get; set; }
    }

    /// <summary>
    /// Unlike AccountServicesSearch, AccountId here is a string rather than a Guid, and paging uses
    /// Page rather than PageNo.
    /// </summary>
    public class RoomsSearch                 
    {
        public string AccountId { get; set; }
        public string SearchCriteria { get; set; }
        public string SortCriteria { get; set; }
        public int? Page { get; set; }
        public int? PageSize { get; set; }
        public string FromDate { get; set; }
        public string ToDate { get; set; }
        public string SortBy { get; set; }

        public string SearchBy { get; set; }
        public bool? RoomsWithExpiredLicensesOnly { get; set; }
    }

    /// <summary>
    /// Carries both an explicit SelectedRooms list and the search filters. Unlike the update
    /// request, it has no expiration date.
    /// </summary>
    public class BulkRemoveRoomLicensesRequest : RoomActions
    {
        public Guid AccountId { get; set; }
        public string LicenseType { get; set; }
        public string ModifiedBy { get; set; }
        public string SearchBy { get; set; }
        public string SearchCriteria { get; set; }
        public string FromDate { get; set; }
        public string ToDate { get; set; }
        public bool? RoomsWithExpiredLicensesOnly { get; set; }
        public List<string> SelectedRooms { get; set; }
    }

    /// <summary>
    /// Has the same selection fields as the removal request, plus NewExpirationDate and two sort
    /// fields.
    /// </summary>
    public class BulkUpdateRoomLicensesRequest : RoomActions
    {
        public Guid AccountId { get; set; }
        public DateTime? NewExpirationDate { get; set; }
        public string LicenseType { get; set; }
        public string ModifiedBy { get; set; }
        public string SearchBy { get; set; }
        public string SearchCriteria { get; set; }
        public string SortBy { get; set; }
        public string SortCriteria { get; set; }
        public string FromDate { get; set; }
        public string ToDate { get; set; }
        public bool? RoomsWithExpiredLicensesOnly { get; set; }
        public List<string> SelectedRooms { get; set; }
    }

    /// <summary>
    /// Same Name and TotalCount shape as UnlicensedRoomsModel.
    /// </summary>
    public class ExpiredLicenseRoomsModel
    {    
        public string Name { get; set; }
        public int TotalCount { get; set; }
       
    }
    /// <summary>
    /// A single-room change that holds both the old and the new expiration dates, the room's id and
    /// name, and a list of activity log entries.
    /// </summary>
    public class RoomLicensesRequest : RoomActions
    {
        public Guid AccountId { get; set; }
        public DateTime? NewExpirationDate { get; set; }
        public DateTime? OldExpirationDate { get; set; }
        public string RoomId { get; set; }
        public string LicenseType { get; set; }
        public string ModifiedBy { get; set; }
        public string RoomName { get; set; }
        public List<Crestron.Component.Models.ActivityLog> ActivityLogs { get; set; } 
    }

    /// <summary>
    /// One room's row: location, hierarchy, top parent group, device count and a LicenseInfo entry
    /// for each license.
    /// </summary>
    public class RoomServicesDetails_New
    {
        public string RoomLocation { get; set; }
        public string RoomName { get; set; }
        public Guid RoomId { get; set; }
        public string RoomHierarchy { get; set; }
        public string TopParentGroupName { get; set; }
        public int DeviceCount { get; set; }
        public List<LicenseInfo> Services { get; set; }
    }

    /// <summary>
    /// A null ExpirationDate leaves the license without an expiry value.
    /// </summary>
    public class LicenseInfo
    {
        public string LicenseType { get; set; }
        public DateTime? ExpirationDate { get; set; }
    }

    /// <summary>
    /// Same Name and TotalCount shape as ExpiredLicenseRoomsModel.
    /// </summary>
    public class UnlicensedRoomsModel
    {
        public string Name { get; set; }
        public int TotalCount { get; set; }
    }
}
