/*
 * Declares an asynchronous contract that orders a list of room service records, given account
 * service info and a sort criteria.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Crestron.Utilities.SearchService;
using Crestron.Utilities.XIORoomServices.RoomLicensesHelpers.Models;

namespace Crestron.Utilities.XIORoomServices.RoomLicensesHelpers.SortHelper
{
    public interface ISortFilter
    {
        /// <summary>
        /// The criteria is a plain string rather than an enum, so each implementation decides which
        /// values it accepts.
        /// </summary>
        Task<List<RoomServicesDetails_New>> SortRecords(List<RoomServicesDetails_New> roomServices, List<IndexedAccountServicesInfo> accountServices, String sortCriteria);
    }
}
