/*
 * Holds a camera's serial and model, as recalled for an adapter.
 */
using Obrotec.Device.Model;


namespace RalroTia.Models;

public record AssociatedCameraInfo(string Serial, DeviceModel Model);
