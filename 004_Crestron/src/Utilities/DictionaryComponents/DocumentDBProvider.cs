/*
 * Reads and writes dictionary-style documents in a DocDB store. Each read method turns a
 * DictionaryFilterCriteria into a SQL-like query string through GetQuery. GetQuery joins the
 * SELECT text from SelectQuery with the WHERE text that ConditionsQuery builds from this
 * instance's operator map. The string and the criteria's collection name then go to the database.
 * Write methods pass documents straight to the DocDB calls, awaiting each one in turn. The
 * operator map is built once in the constructor and shared by every query.
 */
using Crestron.Utilities.DictionaryComponents.Extensions;
using Crestron.Utilities.DictionaryComponents.Filter;
using Crestron.Utilities.DictionaryComponents.Interfaces;
using Crestron.Utilities.DictionaryComponents.Models;
using microservice_configManagerLib;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Crestron.Utilities.DictionaryComponents
{
    public class DocumentDBProvider:IDataProvider
    {
        /// <summary>
        /// ConditionsQuery reads the operator text from this map, not from the QueryField's own
        /// mapping, so builders need to set only the Operator.
        /// </summary>
        private Dictionary<Operator, OperatorMapping> DocDBOperators { get; set; }

        IDocDB _database;
        private ILog _log;

        public DocumentDBProvider(string databaseName, IConfigManager config, ILog log)
        {
            // The DocDB is created here with the given database name, so one provider instance
            // works against one database.
            _database = new DocDB(config,log,null,databaseName);
            _log = log;
            DocDBOperators = BuildDocDBOperators();

        }

        public TDocument GetDocument<TKey, TValue, TDocument>(DictionaryFilterCriteria filters) where TDocument :DictionaryModelBase<TKey, TValue>
        {
            string query = GetQuery(filters);

            // Returns the first match, or null when the query finds nothing; any further matches
            // are read and then dropped.
            return _database.Get<TDocument>(filters.DbCollection, query).ToList().FirstOrDefault();
               
        }

        public List<TDocument> GetDocuments<TKey, TValue, TDocument>(DictionaryFilterCriteria filters) where TDocument: DictionaryModelBase<TKey, TValue>
        {
            string query = GetQuery(filters);

            return _database.Get<TDocument>(filters.DbCollection,query).ToList();
        
        }

        public List<TKey> GetDocumentsKeys<TKey>(DictionaryFilterCriteria filters) 
        {
            string query = GetQuery(filters);

            // With criteria from BuildForAllDocsKeys the query selects VALUE c.Model.Key, so each
            // result is a bare key rather than a whole document.
            return _database.Get<TKey>(filters.DbCollection, query).ToList();

        }

        public Dictionary<TKey, TValue> GetDocKeyValues<TKey, TValue, TDocument>(DictionaryFilterCriteria filters) where TDocument: DictionaryModelBase<TKey,TValue>
        {
            string query = GetQuery(filters);

            // ToDictionary throws ArgumentException if two returned documents share the same
            // Model.Key.
            return _database.Get<TDocument>(filters.DbCollection,query)
                                             .ToDictionary(x => x.Model.Key, x => x.Model.Value);
        }

        public async Task<List<TDocument>> Create<TKey,TValue,TDocument>(List<TDocument> documents, string collectionName)  where TDocument : DictionaryModelBase<TKey, TValue>
        {
            List<TDocument> createdDocuments = new List<TDocument>();
            // Creates run one after another, and the returned list keeps the input order.
            foreach (var document in documents)
                createdDocuments.Add(await _database.Create(collectionName, document));

            return createdDocuments;
        }

        public async Task<TDocument> UpsertIfNotModified<TKey, TValue, TDocument>(TDocument document, string collectionName) where TDocument: DictionaryModelBase<TKey,TValue>
        {
            return await _database.UpsertIfNotModified(collectionName, document);
        }

        public async Task<TDocument> UpdateIfNotModified<TKey, TValue, TDocument>(TDocument document, string collectionName) where TDocument : DictionaryModelBase<TKey, TValue>
        {
            return await _database.UpdateIfNotModified(document.id.ToString(), collectionName, document);
        }

        public async Task<bool> Delete(List<string> documentIds, string partitionKey, string collectionName)
        {
            // Returns false only for a null list; otherwise it returns true after each id has been
            // sent to Delete in order, with every id using the same partition key.
            if (documentIds != null)
            {
                foreach (var id in documentIds)
                    await _database.Delete(id,collectionName, partitionKey);

                return true;
            }

            return false;

        }

        #region Private

        string GetQuery(DictionaryFilterCriteria filterCriteria)
        {
            var query = filterCriteria.SelectQuery();
            var conditions = filterCriteria.ConditionsQuery(DocDBOperators);

            // With no conditions the bare SELECT is returned; otherwise the two parts are joined,
            // e.g. 'select * from c ' plus ' Where c.cid = 'x' ' gives 'select * from c  Where
            // c.cid = 'x' '.
            if (string.IsNullOrEmpty(conditions))
                return query;
            else
                query += conditions;

            return query;
        }
        #endregion

        private Dictionary<Operator, OperatorMapping> BuildDocDBOperators()
        {
            var docDBOperator = new Dictionary<Operator, OperatorMapping>();
            // Only Equal, NotEqual and In are mapped here; a QueryField with any other Operator
            // makes ConditionsQuery throw KeyNotFoundException.
            docDBOperator.Add(Operator.Equal, new OperatorMapping() {Condition = Operator.Equal, ConditionString = "=" });
            docDBOperator.Add(Operator.NotEqual, new OperatorMapping() { Condition = Operator.NotEqual, ConditionString = "!=" });
            docDBOperator.Add(Operator.In, new OperatorMapping() { Condition = Operator.In, ConditionString = "in" });

            return docDBOperator;
        }
    }
}
