/*
 * Data shapes for an account's services: AccountServices links an optional document id and an
 * account id to a dictionary of named Services entries. Each entry holds a start and end date, an
 * optional count, a PONumber and modification stamps.
 */
using Crestron.Component.Models;
using System;
using System.Collections.Generic;

namespace Crestron.Utilities.Models.AccountServices
{
	public class AccountServices : IAccountServices
    {
        public Guid? id { get; set; }

        public Guid AccountId { get; set; }

        public Dictionary<string, Services> Services { get; set; }
    }

    public class Services : IServices
    {
        public string Name { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        public long? TotalCount { get; set; }

        public string PONumber { get; set; }

        public DateTime ModifiedDate { get; set; }

        public string ModifiedBy { get; set; }
    }
}
