/*
 * Defines four firmware status values, Release (0) through Unsupported (3).
 */
namespace Crestron.Utilities.Models.Firmware {
	public enum Status {
		Release,
		PreRelease,
		Hide,
		Unsupported
	} // enum
} // namespace
