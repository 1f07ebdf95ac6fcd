/*
 * Outcome of IDriveStateEngine.Download: Success, or the step that stopped it, such as a failed
 * write or mismatched parameters.
 */
namespace DriveWorksEZ.Enums
{
	public enum DownloadResult
	{
		Success,
		WrongOption,
		DifferentProjectDetected,
		DisableDeviceFailed,
		RelatedParamMismatch,
		RelatedParamError,
		ConnectionParamError,
		WriteFailed,
		WriteUserIdCustNoFailed,
		WritePublicProjectFailed,
		WriteScanTimeFailed,
		WriteCompileFailed,
		ParamSaveError
	}
}
