/*
 * Describes an account's service records: an optional id, the account Guid, and Services keyed by
 * string. IServices gives each record's name, start and end dates, optional total count, and
 * modification date and author.
 */
using System;
using System.Collections.Generic;

namespace Crestron.Utilities.Models.AccountServices
{
    public interface IAccountServices
    {
        Nullable<Guid> id { get; set; }
        Guid AccountId { get; set; }
        /// <summary>
        /// The dictionary values use the concrete Services type, not IServices.
        /// </summary>
        Dictionary<string, Services> Services { get; set; }
    }

    public interface IServices
    {
        string Name { get; set; }
        DateTime StartDate { get; set; }
        DateTime EndDate { get; set; }
        Nullable<long> TotalCount { get; set; }
        DateTime ModifiedDate { get; set; }
        String ModifiedBy { get; set; }
    }
}
