/*
 * Reads the DSTRemovedTimezones reference document once, in the constructor, and serves its
 * timezone list from memory. The collection name comes from the ReferenceDataDBCollectionName
 * setting, or ReferenceData when that setting is empty. If the load throws, the exception is
 * logged and the cached document stays null, so both lookups return null for the life of the
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Crestron.Utilities.ScheduledActions
{
    public class DSTRemovedTimezonesHelper : IDSTRemovedTimezones
    {
        private DSTRemovedTimezones _dSTRemovedTimezones;
        private readonly IDocDB _docDB;
        private readonly microservice_configManagerLib.IConfigManager _config;
        private readonly ILog _log;

        public DSTRemovedTimezonesHelper(IDocDB docDB, microservice_configManagerLib.IConfigManager config, ILog log)
        {
            _docDB = docDB;
            _config = config;
            _log = log;
             LoadDstRemovedTimezones();
        }

        private void LoadDstRemovedTimezones()
        {
            try
            {
                var sqlquery = $"select c.id,c.Timezones from c where c.id='DSTRemovedTimezones'";
                var collectionName = (!String.IsNullOrEmpty(_config["ReferenceDataDBCollectionName"])) ? _config["ReferenceDataDBCollectionName"] : "ReferenceData";
                // Keeps only the first document returned; when none comes back the cache stays
                // null.
                _dSTRemovedTimezones = _docDB.Get<DSTRemovedTimezones>(collectionName, sqlquery).ToList().FirstOrDefault();
            }
            catch (Exception ex)
            {
                _log.WriteException(ex);
            }
        }

        public List<DSTRemovedTimezone> GetDSTRemovedTimezones() 
        {
            if (_dSTRemovedTimezones != null)
                return _dSTRemovedTimezones.Timezones;
            else
                return null;

        }

        public DSTRemovedTimezone GetDSTRemovedTimezone(string id)
        {
            // Compares Id with case-sensitive ordinal equality and returns the first match, or
            // null when nothing matches or nothing was loaded.
            if (_dSTRemovedTimezones?.Timezones != null)
                return _dSTRemovedTimezones.Timezones.Where(e => e.Id.Equals(id)).FirstOrDefault();
            else
                return null;
        }
    }
}
