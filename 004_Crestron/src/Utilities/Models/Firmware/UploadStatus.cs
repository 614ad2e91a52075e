/*
 * Defines Completed (0) and InProgress (1); an unset value reads as Completed.
 */
namespace Crestron.Utilities.Models.Firmware {
	public enum UploadStatus {
		Completed,
		InProgress
    }
}
