/*
 * Outcome of IDriveStateEngine.ParameterWrite: Success, or why the write failed.
 */
namespace DriveWorksEZ.Enums
{
	public enum WriteParameterResult
	{
		Success,
		WriteFailed,
		RomEnterError,
		DriveMd5Mismatch
	}
}
