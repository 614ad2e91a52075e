/*
 * Models a merge action as a list of DeviceOperations, each keyed by TargetObject and carrying
 * per-property Results. Union folds a newer action into an existing one by TargetObject. Copy
 * removes an action's duplicate operations and returns a deep copy made by a JSON round trip. The
 * enums are written as their names through StringEnumConverter.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Collections.Generic;
using System.Linq;

namespace Crestron.Component.Models
{
    public class Result
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public OperationStateEnum? OperationState { get; set; }
        public string Property { get; set; }
        public string Path { get; set; }
        public int? StatusId { get; set; }
        public string StatusInfo { get; set; }

        public enum OperationStateEnum
        {
            NA,
            Rejected,
            Applied,
            SUCCESSFUL,
            ERROR
        }
    }

    public class DeviceOperation
    {
        public string TargetObject { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        public DeliveryStateEnum? DeliveryState { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        public OperationEnum? Operation { get; set; }
        public List<Result> Results { get; set; }

        public enum OperationEnum
        {
            NA,
            SetPartial,
            SetFull,
            Set
        }
    }

    public class MergeAction : ObjectVersion
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public DeliveryStateEnum? DeliveryState { get; set; }
        public List<DeviceOperation> Operations { get; set; }
        public string Message { get; set; }
    }

    public static class MergeActionExtensions
    {
        /// <summary>
        /// Does nothing unless both actions exist and updatedAction has at least one operation;
        /// after that, DeliveryState is overwritten, even with null.
        /// </summary>
        public static void Union(this MergeAction originalAction, MergeAction updatedAction, bool ClearResults = false)
        {
            if (originalAction != null && updatedAction != null && updatedAction.Operations != null && updatedAction.Operations.Any())
            {
                // A null list becomes a new list holding the same operation objects, so the loop
                // below just replaces each one with itself.
                if (originalAction.Operations == null) originalAction.Operations = updatedAction.Operations.ToList();

                originalAction.DeliveryState = updatedAction.DeliveryState;

                foreach (DeviceOperation op in updatedAction.Operations)
                {
                    //clear the Results
                    if (ClearResults) { op.Results = null; }

                    //update existing operations
                    int updateIndex = originalAction.Operations.FindIndex(x => x.TargetObject == op.TargetObject);
                    // FindIndex takes the first match by TargetObject. Example: original [A, B]
                    // merged with updated [B2, C] gives [A, B2, C]. The stored op is the same
                    // instance as in updatedAction, including its Results when ClearResults has
                    // set them to null.
                    if (updateIndex >= 0)
                    {
                        originalAction.Operations[updateIndex] = op;
                        continue;
                    }

                    //if no existing operation match found by path, add new operation
                    originalAction.Operations.Add(op);
                }
            }
        }

        public static MergeAction Copy(this MergeAction sourceAction)
        {
            if (sourceAction != null && sourceAction.Operations != null && sourceAction.Operations.Any())
            {
                // This rewrites sourceAction.Operations in place, keeping the first operation for
                // each TargetObject in first-seen order: [A1, B, A2] becomes [A1, B].
                sourceAction.Operations = sourceAction.Operations.GroupBy(x => x.TargetObject)
                    .Select(y => y.First()).ToList(); // removes any duplicate Operations with same path

                MergeAction mergeAction = JsonConvert.DeserializeObject<MergeAction>(
                    JsonConvert.SerializeObject(
                        sourceAction,
                        new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore, MissingMemberHandling = MissingMemberHandling.Ignore }
                ));

                return mergeAction;
            }
            // Null input, or an action without operations, comes back as the same instance rather
            // than a copy.
            return sourceAction;
        }
    }
}
