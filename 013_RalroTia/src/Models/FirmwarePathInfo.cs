/*
 * Pairs a firmware version with the file path and source it came from.
 */
using Obrotec.Device.Model;
using Obrotec.Sdk.Models;

namespace RalroTia.Models;

public record FirmwarePathInfo(FirmwareVersion Version, string FilePath, FileSource Source);
