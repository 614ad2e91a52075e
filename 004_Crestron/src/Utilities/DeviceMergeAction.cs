/*
 * Merges an updated device document into the stored one, driven by the update's action block. With
 * no action, or an action without operations, the whole update is merged as a partial set.
 * Otherwise each operation is merged in turn against its target object, each merge starting from
 * the previous result. After that the stored device's action keeps only operations that named a
 * target and were not full sets. Errors are logged and rethrown.
 */
using Crestron.Device.Models;
using System;

namespace Crestron.Utilities
{
    using Crestron.Component.Models;
    using Device = Crestron.Device.Models.Device;

    public static class DeviceMergeAction
    {
        public static Device ApplyActions(Device originalDevice, Device updatedDevice, ILog Log)
        {

            try
            {
                if (updatedDevice.Action == null)
                {
                    Log.Write("Performing partial document merge for device.", clientId: originalDevice.cid);
                    return DocumentMerge.Merge<Device>(originalDevice, updatedDevice, string.Empty, DeviceOperation.OperationEnum.SetPartial, Log, false);
                }

                if (updatedDevice.Action != null && updatedDevice.Action.Operations != null)
                {
                    MergeAction mergeAction = updatedDevice.Action.Copy();
                    originalDevice.Action = updatedDevice.Action;
                    foreach (DeviceOperation operation in updatedDevice.Action.Operations)
                    {
                        Log.Write(string.Format("Performing merge for Target Object: {0}, Operation: {1}", operation.TargetObject, operation.Operation.ToString()), clientId: originalDevice.cid);
                        // Each merge takes the previous result as its base, so operations apply in
                        // list order and a later one can overwrite an earlier one's changes.
                        originalDevice = DocumentMerge.Merge<Device>(originalDevice, updatedDevice, operation.TargetObject, operation.Operation, Log, false);
                    }

                    // For example, operations [SetFull on "", SetPartial on "settings"] leave only
                    // the "settings" entry on the stored action.
                    originalDevice.Action.Operations.RemoveAll(x =>
                        string.IsNullOrEmpty(x.TargetObject) || x.Operation == Crestron.Component.Models.DeviceOperation.OperationEnum.SetFull
                    );
                    updatedDevice.Action = mergeAction;
                }
                else
                {
                    Log.Write("No Actions/Operations to Apply for device. Merging full device document.", clientId: originalDevice.cid);
                    return DocumentMerge.Merge<Device>(originalDevice, updatedDevice, string.Empty, DeviceOperation.OperationEnum.SetPartial, Log, false);
                }
            }
            catch (Exception ex)
            {
                Log.WriteException(ex);
                throw;
            }
            return originalDevice;
        }
    }
}
