/*
 * Wraps account services query results as a copied list together with a total, and describes one
 * indexed account service record.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Crestron.Utilities.SearchService
{
    public class IndexedAccountServicesData
    {
        public IndexedAccountServicesData(int naccountservices, List<IndexedAccountServicesInfo> accountservices)
        {
            TotalAccountServices = naccountservices;
            // ToList copies the incoming list, so later changes to the caller's list do not show
            // up here; a null list throws ArgumentNullException.
            AccountServices = accountservices.ToList();
        }

        public List<IndexedAccountServicesInfo> AccountServices { get; private set; }

        public int TotalAccountServices { get; private set; }
    }

    public class IndexedAccountServicesInfo
    {
        public string AccountId { get; set; }
        public string id { get; set; }
        public string LicenseType { get; set; }
        public string RoomId { get; set; }
        public string Status { get; set; }
        public DateTime? CreatedDate { get; set; }
        public DateTime? ModifiedDate { get; set; }
        public DateTime? ExpirationDate { get; set; }
        public DateTime? ExtendedDate { get; set; }
        public bool? IsExtended { get; set; }
        public string FormattedExpirationDate { get; set; }
        public string User { get; set; }
        public string PurchaseOrder { get; set; }
        public string DocumentType { get; set; }
    }
}
