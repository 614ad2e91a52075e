/*
 * Defines four group kinds numbered 0 to 3, with HotDeskLegacyGroup last.
 */
namespace Crestron.Utilities.Models.Group {
	public enum GroupType {
		Group,
		Room,
		Desk,
                HotDeskLegacyGroup
    }
}
