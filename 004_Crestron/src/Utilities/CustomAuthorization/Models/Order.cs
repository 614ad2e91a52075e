/*
 * Holds one order's number, free-text notes and a non-nullable order date.
 */
using System;

namespace Crestron.Utilities.CustomAuthorization.Models
{
    public class Order
    {
        public string OrderNumber { get; set; }
        public string OrderNotes { get; set; }
        public DateTime OrderDate { get; set; }
    }
}
