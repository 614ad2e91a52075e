/*
 * Applies the optional expired-licenses-only filter that every processor runs last. It keeps only
 * rooms with at least one Added license whose expiration date is before today's UTC date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Crestron.Utilities.Models;
using Crestron.Utilities.SearchService;
using Crestron.Utilities.XIORoomServices.RoomLicensesHelpers.Models;

namespace Crestron.Utilities.XIORoomServices.RoomLicensesHelpers.SearchHelper
{
  public class ShowExpiredLicensesProcessor
  {
    #region Methods

    public static Task<List<RoomServicesDetails_New>> GetRoomServices(RoomsSearch search, List<RoomServicesDetails_New> roomServicesDetails, List<IndexedAccountServicesInfo> accountServices)
    {
      // A null or false flag returns the input list untouched, and accountServices is then never
      // read.
      if (search.RoomsWithExpiredLicensesOnly.HasValue && search.RoomsWithExpiredLicensesOnly.Value)
      {
        // Compares whole UTC dates, so a license expiring today does not count as expired. A
        // matching license with no ExpirationDate throws InvalidOperationException from Value.
        var expiredLicenseRooms = accountServices.Where(e => e.RoomId != null && e.Status == LicenseStatus.Added.ToString() && e.ExpirationDate.Value.Date < DateTime.UtcNow.Date)
          .Select(e => e.RoomId)
          .Distinct();
        // Rooms keep their original order, and Distinct above keeps a room with several expired
        // licenses from repeating.
        roomServicesDetails = (from rsd in roomServicesDetails
                               join elr in expiredLicenseRooms on rsd.RoomId.ToString() equals elr
                               select rsd).ToList();
      }

      // The work is synchronous; the result is wrapped as a completed task to fit the awaited
      // calls in the processors.
      return Task.FromResult(roomServicesDetails);
    }

    #endregion
  }
}
