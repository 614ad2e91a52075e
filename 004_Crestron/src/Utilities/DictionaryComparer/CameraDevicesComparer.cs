/*
 * Compares three snapshots of one device's camera data (the output device, the current state and
 * the original) and sends the differences through the event hub client as separate messages. Two
 * dictionaries are handled in the same way: Cameras first, then CameraIntelligentVideo. For each
 * one, the keys are split into new, updated and deleted sets, and each set is sent in that order,
 * each send awaited before the next. Every message is a fresh device from BuildDevice. It carries
 * the output device's cid, Region and first operation, plus a CameraDevices that holds only the
 * entries being reported and the output's Version.
 */
using Crestron.Device.Models;
using Crestron.Utilities.Models;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Crestron.Utilities.DictionaryComparer
{
	/// <summary>
	/// Has no fields, so nothing is kept between calls; each SendtoDevice call builds its own
	/// Context.
	/// </summary>
	internal sealed class CameraDevicesComparer
	{
		/// <summary>
		/// Bundles the arguments of one SendtoDevice call so the static helpers can share them;
		/// every property is read-only once constructed.
		/// </summary>
		private class Context
		{
			public Context(string targetObject, IEventHubClient eventhubClient,Crestron.Device.Models.Device outputDevice, Crestron.Device.Models.Device deviceState, Crestron.Device.Models.Device originalDevice, Utilities.ILog log)
            {
				TargetObject = targetObject;
				EventhubClient = eventhubClient;
				OutputDevice = outputDevice;
				DeviceState = deviceState;
				OriginalDevice = originalDevice;
				Log = log;
			}
			public string TargetObject { get; }
			public IEventHubClient EventhubClient { get; }
			public Crestron.Device.Models.Device OutputDevice { get; }
			public Crestron.Device.Models.Device DeviceState { get; }
			public Crestron.Device.Models.Device OriginalDevice { get; }
			public Utilities.ILog Log { get; }
		}

		/// <summary>
		/// Sends nothing when any of the three devices is null; targetObject, eventhubClient and
		/// log are not checked. Every camera message is sent before any intelligent video message,
		/// because the two handlers are awaited in turn.
		/// </summary>
		public async Task SendtoDevice(string targetObject, IEventHubClient eventhubClient,Crestron.Device.Models.Device outputDevice, Crestron.Device.Models.Device deviceState, Crestron.Device.Models.Device originalDevice, Utilities.ILog log)
        {
			if (outputDevice != null && deviceState != null && originalDevice != null)
			{
				Context context = new Context(targetObject,eventhubClient, outputDevice, deviceState, originalDevice, log);
				
				await HandleCameras(context);
				await HandleCameraIntelligentVideos(context);
			} 
		}

		/// <summary>
		/// Example: the original has a and b, and the state has a flagged deleted, b and c. Then
		/// currentKeys is [b, c], deletedKeys is [a], originalKeys becomes [b], newEntries is [c]
		/// and updatedEntries is [b]. The three sends then report c as new, b as updated if its
		/// Name changed, and a as deleted.
		/// </summary>
		private static async Task HandleCameras(Context context)
        {
			// The output device decides whether this dictionary is handled at all; if it has no
			// cameras, nothing is sent, even when the state flags entries as deleted.
			if (context.OutputDevice.CameraDevices?.Cameras?.Any() == true)
			{
				List<string> outputKeys = GetCameraKeys(context.OutputDevice.CameraDevices);
				List<string> currentKeys = GetCameraKeys(context.DeviceState.CameraDevices);
				List<string> originalKeys = GetCameraKeys(context.OriginalDevice.CameraDevices);

				// The union is taken before deleted keys are pruned from originalKeys, so it holds
				// every non-deleted key from both snapshots.
				List<string> currentKeyList = GetUnionOfCurrentKeys(originalKeys, currentKeys);

				// Deleted keys come only from the current state, so they include entries that
				// never appeared in the original snapshot.
				var deletedKeys = context.DeviceState.CameraDevices?.Cameras?.Any() == true ? context.DeviceState.CameraDevices.Cameras
						.Where(x => x.Value.IsDeleted == true)
						.Select(x => x.Key)
						.ToList()
					: new List<string>();

				if (originalKeys.Any())
				{
					if (deletedKeys.Any())
					{
						originalKeys.RemoveAll(x => deletedKeys.Contains(x));
					}
				}

				List<string> newEntries = null;
				List<string> updatedEntries = null;
				// With no original keys left, every current key counts as new and updatedEntries
				// stays null, which SendUpdatedCameraEntries treats as nothing to send.
				if (originalKeys.Any())
				{
					newEntries = currentKeys.Where(x => !originalKeys.Contains(x)).ToList();
					updatedEntries = currentKeys.Where(x => originalKeys.Contains(x)).ToList();
				}
                else
                {
					newEntries = currentKeys;
				}

				// If an awaited send throws, the exception propagates and the later sends in this
				// method do not run.
				await SendNewCameraEntries(context, outputKeys, originalKeys, newEntries);
				await SendUpdatedCameraEntries(context, outputKeys, updatedEntries);
				await SendDeletedCameraEntries(context,currentKeyList, deletedKeys);
			}
		}

		/// <summary>
		/// Runs the same steps as HandleCameras on the CameraIntelligentVideo dictionary, with
		/// GetCameraIntelligentVideoKeys supplying the three key sets.
		/// </summary>
		private static async Task HandleCameraIntelligentVideos(Context context)
		{
			if (context.OutputDevice.CameraDevices?.CameraIntelligentVideo?.Any() == true)
			{
				List<string> outputKeys = GetCameraIntelligentVideoKeys(context.OutputDevice.CameraDevices);
				List<string> currentKeys = GetCameraIntelligentVideoKeys(context.DeviceState.CameraDevices);
				List<string> originalKeys = GetCameraIntelligentVideoKeys(context.OriginalDevice.CameraDevices);


				List<string> currentKeyList = GetUnionOfCurrentKeys(originalKeys, currentKeys);

				var deletedKeys = context.DeviceState.CameraDevices?.CameraIntelligentVideo?.Any() == true ? context.DeviceState.CameraDevices.CameraIntelligentVideo
						.Where(x => x.Value.IsDeleted == true)
						.Select(x => x.Key)
						.ToList()
					: new List<string>();

				if (originalKeys.Any())
				{
					if (deletedKeys.Any())
					{
						originalKeys.RemoveAll(x => deletedKeys.Contains(x));
					}
				}

				List<string> newEntries = null;
				List<string> updatedEntries = null;
				if (originalKeys.Any())
				{
					newEntries = currentKeys.Where(x => !originalKeys.Contains(x)).ToList();
					updatedEntries = currentKeys.Where(x => originalKeys.Contains(x)).ToList();
				}
				else
				{
					newEntries = currentKeys;
				}

				await SendNewCameraIntelligentVideoEntries(context, outputKeys, originalKeys, newEntries);
				await SendUpdatedCameraIntelligentVideoEntries(context, outputKeys, updatedEntries);
				await SendDeletedCameraIntelligentVideoEntries(context, currentKeyList, deletedKeys);
			}
		}

		/// <summary>
		/// Sends one message holding every added key that outputKeys also lists, in the order of
		/// outputKeys, each paired with its value from the current state. Added keys missing from
		/// the output are dropped. Reading Operations[0] requires the output device to carry at
		/// least one operation.
		/// </summary>
		private static async Task SendNewCameraEntries(Context context, IEnumerable<string> outputKeys, ICollection<string> originalKeys, ICollection<string> addedKeys)
		{
			if (addedKeys?.Any() == true)
			{
				var newCurrentKeyList = outputKeys.Where(addedKeys.Contains).ToArray();
				context.Log.Write("Sending new keys  for " + context.TargetObject + " as " + JsonConvert.SerializeObject(newCurrentKeyList), "", "", "", context.DeviceState.cid, "", "", "", "", "", "", null,Log.Severity.Trace, MessageDirection.NA);
				if (newCurrentKeyList.Any())
				{
					var updatedDevice = BuildDevice(context.OutputDevice, context.OutputDevice.Action.Operations[0]);
					updatedDevice.CameraDevices = new CameraDevices { Cameras = new Dictionary<string, CameraX>(), Version = context.OutputDevice?.CameraDevices?.Version};
					foreach (var newKey in newCurrentKeyList)
					{
						// Records each sent key in the caller's originalKeys list.
						originalKeys.Add(newKey);
						// The key was taken from the state's own dictionary, so this lookup finds
						// the entry. The keys are distinct because they come from dictionary keys,
						// so the Add below cannot meet a duplicate.
						var newObject = context.DeviceState.CameraDevices?.Cameras?.Where(x => x.Key == newKey)?.Select(y => y.Value)?.ToList().FirstOrDefault();
						updatedDevice.CameraDevices.Cameras.Add(newKey, newObject);
					}
					context.Log.Write("Added new entries to CameraDevices.Cameras  " + JsonConvert.SerializeObject(updatedDevice), "", "", "", context.OutputDevice.cid, "", "", "", "", "", "", null, Log.Severity.Trace, MessageDirection.NA);
					await context.EventhubClient.Send(updatedDevice.Region, updatedDevice.cid, updatedDevice);
				}
			}
		}

		/// <summary>
		/// Same as SendNewCameraEntries, but for the CameraIntelligentVideo dictionary.
		/// </summary>
		private static async Task SendNewCameraIntelligentVideoEntries(Context context, IEnumerable<string> outputKeys, ICollection<string> originalKeys, ICollection<string> addedKeys)
		{
			if (addedKeys?.Any() == true)
			{
				var newCurrentKeyList = outputKeys.Where(addedKeys.Contains).ToArray();
				context.Log.Write("Sending new keys  for " + context.TargetObject + " as " + JsonConvert.SerializeObject(newCurrentKeyList), "", "", "", context.DeviceState.cid, "", "", "", "", "", "", null, Log.Severity.Trace, MessageDirection.NA);
				if (newCurrentKeyList.Any())
				{
					var updatedDevice = BuildDevice(context.OutputDevice, context.OutputDevice.Action.Operations[0]);
					updatedDevice.CameraDevices = new CameraDevices { CameraIntelligentVideo = new Dictionary<string, CameraIntelligentVideo>(), Version = context.OutputDevice?.CameraDevices?.Version};
					foreach (var newKey in newCurrentKeyList)
					{
						originalKeys.Add(newKey);
						var newObject = context.DeviceState.CameraDevices?.CameraIntelligentVideo?.Where(x => x.Key == newKey)?.Select(y => y.Value)?.ToList().FirstOrDefault();
						updatedDevice.CameraDevices.CameraIntelligentVideo.Add(newKey, newObject);
					}
					context.Log.Write("Added new entries to CameraDevices.Cameras  " + JsonConvert.SerializeObject(updatedDevice), "", "", "", context.OutputDevice.cid, "", "", "", "", "", "", null, Log.Severity.Trace, MessageDirection.NA);
					await context.EventhubClient.Send(updatedDevice.Region, updatedDevice.cid, updatedDevice);
				}
			}
		}

		/// <summary>
		/// A key present in both snapshots is sent only when the camera's Name differs between the
		/// original and the current state; a change to any other field does not put it in the
		/// message. For example, b named Lobby originally and Hall now is sent with the current
		/// value. If no key passes, the keys are still logged but no message is sent.
		/// </summary>
		private static async Task SendUpdatedCameraEntries(Context context, IEnumerable<string> outputKeys, ICollection<string> updatedKeys)
		{
			if (updatedKeys?.Any() == true)
			{
				var updatedCurrentKeyList = outputKeys.Where(updatedKeys.Contains).ToList();
				context.Log.Write("Sending updated keys for " + context.TargetObject + " as " + JsonConvert.SerializeObject(updatedCurrentKeyList), "", "", "", context.DeviceState.cid, "", "", "", "", "", "", null, Log.Severity.Trace, MessageDirection.NA);
				if (updatedCurrentKeyList.Any())
				{
					Crestron.Device.Models.Device updatedDevice = BuildDevice(context.OutputDevice, context.OutputDevice.Action.Operations[0]);
					updatedDevice.CameraDevices = new CameraDevices { Cameras = new Dictionary<string, CameraX>(), Version = context.OutputDevice?.CameraDevices?.Version};
					foreach (string modifiedEntryKey in updatedCurrentKeyList)
					{
						// modifiedDevice is null when the original lacks the key, and the filter
						// on the next line then rejects every entry.
						CameraX modifiedDevice = context.OriginalDevice?.CameraDevices?.Cameras?.ContainsKey(modifiedEntryKey) == true ? context.OriginalDevice.CameraDevices.Cameras[modifiedEntryKey] : null;
						CameraX newDevice = context.DeviceState?.CameraDevices?.Cameras?.Where(x => x.Key == modifiedEntryKey && (modifiedDevice != null && modifiedDevice.Name != x.Value.Name))?.Select(y => y.Value)?.ToList().FirstOrDefault();
						if (newDevice != null)
						{
							updatedDevice.CameraDevices.Cameras.Add(modifiedEntryKey, newDevice);
						}
					}

					if (updatedDevice.CameraDevices.Cameras.Any())
					{
						context.Log.Write("Sending CameraDevices updated Dictionary entry  " + JsonConvert.SerializeObject(updatedDevice), "", "", "", context.OutputDevice.cid, "", "", "", "", "", "", null, Log.Severity.Trace, MessageDirection.NA);
						await context.EventhubClient.Send(updatedDevice.Region, updatedDevice.cid, updatedDevice);
					}
				}
			}
		}

		/// <summary>
		/// Unlike the camera version, this one compares no fields: each shared key that exists in
		/// the original is sent with its current value.
		/// </summary>
		private static async Task SendUpdatedCameraIntelligentVideoEntries(Context context, IEnumerable<string> outputKeys, ICollection<string> updatedKeys)
		{
			if (updatedKeys?.Any() == true)
			{
				var updatedCurrentKeyList = outputKeys.Where(updatedKeys.Contains).ToList();
				context.Log.Write("Sending updated keys for " + context.TargetObject + " as " + JsonConvert.SerializeObject(updatedCurrentKeyList), "", "", "", context.DeviceState.cid, "", "", "", "", "", "", null, Log.Severity.Trace, MessageDirection.NA);
				if (updatedCurrentKeyList.Any())
				{
					Crestron.Device.Models.Device updatedDevice = BuildDevice(context.OutputDevice, context.OutputDevice.Action.Operations[0]);
					updatedDevice.CameraDevices = new CameraDevices { CameraIntelligentVideo = new Dictionary<string, CameraIntelligentVideo>(), Version = context.OutputDevice?.CameraDevices?.Version};
					foreach (string modifiedEntryKey in updatedCurrentKeyList)
					{
						CameraIntelligentVideo modifiedDevice = context.OriginalDevice?.CameraDevices?.CameraIntelligentVideo?.ContainsKey(modifiedEntryKey) == true ? context.OriginalDevice.CameraDevices.CameraIntelligentVideo[modifiedEntryKey] : null;
						// The only test besides the key match is that the original holds the
						// entry.
						CameraIntelligentVideo newDevice = context.DeviceState?.CameraDevices?.CameraIntelligentVideo?.Where(x => x.Key == modifiedEntryKey && (modifiedDevice != null))?.Select(y => y.Value)?.ToList().FirstOrDefault();
						if (newDevice != null)
						{
							updatedDevice.CameraDevices.CameraIntelligentVideo.Add(modifiedEntryKey, newDevice);
						}
					}

					if (updatedDevice.CameraDevices.CameraIntelligentVideo.Any())
					{
						context.Log.Write("Sending CameraDevices updated Dictionary entry  " + JsonConvert.SerializeObject(updatedDevice), "", "", "", context.OutputDevice.cid, "", "", "", "", "", "", null, Log.Severity.Trace, MessageDirection.NA);
						await context.EventhubClient.Send(updatedDevice.Region, updatedDevice.cid, updatedDevice);
					}
				}
			}
		}

		/// <summary>
		/// Deleted keys are sent without filtering against outputKeys. Each maps to an empty
		/// CameraX, so the message carries keys rather than data. The keys are also removed from
		/// allKeys, the union list the caller passed in.
		/// </summary>
		private static async Task SendDeletedCameraEntries(Context context, List<string> allKeys, List<string> deletedKeys)
		{
			if (deletedKeys?.Any() == true)
			{
				allKeys.RemoveAll(x => deletedKeys.Contains(x));
				var updatedDevice = BuildDevice(context.OutputDevice, context.OutputDevice.Action.Operations[0]);
				updatedDevice.CameraDevices = new CameraDevices { Cameras = new Dictionary<string, CameraX>(), Version = context.OutputDevice?.CameraDevices?.Version};
				foreach (var x in deletedKeys) updatedDevice.CameraDevices.Cameras.Add(x, new CameraX());
				context.Log.Write("Sending deleted keys for " + context.TargetObject + " as " + JsonConvert.SerializeObject(updatedDevice.CameraDevices.Cameras.Keys), "", "", "", context.DeviceState.cid, "", "", "", "", "", "", null, Log.Severity.Trace, MessageDirection.NA);
				await context.EventhubClient.Send(updatedDevice.Region, updatedDevice.cid, updatedDevice);
			}
		}

		/// <summary>
		/// Same as SendDeletedCameraEntries, with each deleted key mapped to an empty
		/// CameraIntelligentVideo.
		/// </summary>
		private static async Task SendDeletedCameraIntelligentVideoEntries(Context context, List<string> allKeys, List<string> deletedKeys)
		{
			if (deletedKeys?.Any() == true)
			{
				allKeys.RemoveAll(x => deletedKeys.Contains(x));
				var updatedDevice = BuildDevice(context.OutputDevice, context.OutputDevice.Action.Operations[0]);
				updatedDevice.CameraDevices = new CameraDevices { CameraIntelligentVideo = new Dictionary<string, CameraIntelligentVideo>(), Version = context.OutputDevice?.CameraDevices?.Version};
				foreach (var x in deletedKeys) updatedDevice.CameraDevices.CameraIntelligentVideo.Add(x, new CameraIntelligentVideo());
				context.Log.Write("Sending deleted keys for " + context.TargetObject + " as " + JsonConvert.SerializeObject(updatedDevice.CameraDevices.CameraIntelligentVideo.Keys), "", "", "", context.DeviceState.cid, "", "", "", "", "", "", null, Log.Severity.Trace, MessageDirection.NA);
				await context.EventhubClient.Send(updatedDevice.Region, updatedDevice.cid, updatedDevice);
			}
		}

		/// <summary>
		/// Copies cid, Region and three fields of the given operation into a new device whose
		/// MergeAction holds a single operation. Every call here passes the output device as
		/// deviceState. Callers set CameraDevices afterwards.
		/// </summary>
		private static Crestron.Device.Models.Device BuildDevice(Crestron.Device.Models.Device deviceState, Crestron.Component.Models.DeviceOperation deviceOperation)
		{
			return new Crestron.Device.Models.Device()
			{
				cid = deviceState.cid,
				Region = deviceState.Region,
				Action = new Crestron.Component.Models.MergeAction()
				{
					Operations = new List<Crestron.Component.Models.DeviceOperation>()
					{
                        new Crestron.Component.Models.DeviceOperation()
                        {
                            Operation = deviceOperation.Operation,
                            TargetObject = deviceOperation.TargetObject,
                            DeliveryState  = deviceOperation.DeliveryState
                        }
					}
				}
			};
		}

		/// <summary>
		/// Returns the keys of cameras not flagged deleted; an IsDeleted of null or false counts as
		/// live. A null holder, a null dictionary or an empty dictionary gives an empty list, never
		/// null.
		/// </summary>
		private static List<string> GetCameraKeys(CameraDevices cameraDevices)
		{
			return cameraDevices?.Cameras?.Any() == true ? cameraDevices.Cameras.Where(x => x.Value.IsDeleted != true).Select(x => x.Key).ToList() : new List<string>();
		}

		private static List<string> GetCameraIntelligentVideoKeys(CameraDevices cameraDevices)
        {
			// Applies the same rules as GetCameraKeys to the CameraIntelligentVideo dictionary.
			return cameraDevices?.CameraIntelligentVideo?.Any() == true ? cameraDevices.CameraIntelligentVideo.Where(x => x.Value.IsDeleted != true).Select(x => x.Key).ToList() : new List<string>();
		}

		/// <summary>
		/// Returns the distinct keys of both lists, the first list's order followed by keys found
		/// only in the second; for example, [a, b] and [b, c] give [a, b, c]. If one list is null,
		/// the other list itself is returned, and null comes back only when both are null.
		/// </summary>
		private static List<string> GetUnionOfCurrentKeys(List<string> deviceEntryList, List<string> outstandingList)
		{
			List<string> output = null;
			if (deviceEntryList != null && outstandingList != null)
			{
				output = deviceEntryList.Union(outstandingList).ToList();
			}
			else if (deviceEntryList != null)
			{
				output = deviceEntryList;
			}
			else if (outstandingList != null)
			{
				output = outstandingList;
			}
			return output;
		}
    }
}
