// Stands in for the Cosmos DB BulkExecutor library's bulk-update types (package not served):
// an update item names one document (id, partition key) and the operations applied to it.
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Azure.CosmosDB.BulkExecutor.BulkUpdate
{
    /// <summary>One change to one field of a document.</summary>
    public abstract class UpdateOperation
    {
        protected UpdateOperation(string field)
        {
            Field = field;
        }

        public string Field { get; }

        internal abstract void Apply(Newtonsoft.Json.Linq.JObject document);
    }

    /// <summary>Sets the field to the value.</summary>
    public class SetUpdateOperation<TValue> : UpdateOperation
    {
        public SetUpdateOperation(string field, TValue value) : base(field)
        {
            Value = value;
        }

        public TValue Value { get; }

        internal override void Apply(Newtonsoft.Json.Linq.JObject document)
        {
            document[Field] = Value == null ? Newtonsoft.Json.Linq.JValue.CreateNull() : Newtonsoft.Json.Linq.JToken.FromObject(Value);
        }
    }

    /// <summary>The operations to apply to the document with this id in this partition.</summary>
    public class UpdateItem
    {
        public UpdateItem(string id, string partitionKey, IEnumerable<UpdateOperation> updateOperations)
        {
            Id = id;
            PartitionKey = partitionKey;
            UpdateOperations = updateOperations?.ToList() ?? new List<UpdateOperation>();
        }

        public string Id { get; }

        public string PartitionKey { get; }

        public IList<UpdateOperation> UpdateOperations { get; }
    }
}
