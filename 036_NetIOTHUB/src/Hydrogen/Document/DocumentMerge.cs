/*
 * Wraps the library document merge and, when given an operation, appends one Result per call that
 * records the target's outcome.
 */
using System.Collections.Generic;
using Crestron.Component.Models;
using Newtonsoft.Json;

namespace Net.IOTHUB.Hydrogen.Document
{
    public static class DocumentMerge
    {       
        /// <summary>
        /// Merges through Crestron.Utilities.DocumentMerge and records the outcome for the target
        /// on the operation's Results. Returns null (default) when the merge failed.
        /// </summary>
        public static T Merge<T>(T originalObject, T updatedObject, string targetObject, DeviceOperation.OperationEnum operation, ref DeviceOperation deviceOperation)
        {
            // A new DbgTraceLog is passed to the library merge on every call.
            T result = Crestron.Utilities.DocumentMerge.Merge<T>(originalObject, updatedObject, targetObject, operation, new DbgTraceLog());

            // A null deviceOperation still runs the merge but records nothing; Results is created
            // on first use, so later calls keep earlier entries.
            if (deviceOperation != null)
            {
                if (deviceOperation.Results == null)
                    deviceOperation.Results = new List<Result>();
                AddResults(deviceOperation.Results, targetObject, result != null);
            }

            return result;
        }
      
        private static void AddResults(List<Result> resultsCollection, string targetObject, bool success)
        {
            Result res = new Result();

            // StatusId is 0 on success and -1 on error, and StatusInfo is set only on error; for a
            // target "Display", both Path and Property become "Display".
            res.StatusId = success ? 0 : -1;

            if (res.StatusId == 0)
            {
                res.OperationState = Result.OperationStateEnum.SUCCESSFUL;
            }
            else
            {
                res.OperationState = Result.OperationStateEnum.ERROR;
                res.StatusInfo = "Error while processing the property";
            }

            res.Path = targetObject;
            res.Property = targetObject;
            resultsCollection.Add(res);
        }
    }
}
