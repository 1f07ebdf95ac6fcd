/*
 * What IDriveStateEngine.Download sends: everything, or only selected parts.
 */
namespace DriveWorksEZ.Enums
{
	public enum DownloadOption
	{
		All,
		ControlHeaderOnly,
		ConnectionHeaderOnly,
		ParametersOnly,
		ControlAndConnectionHeader,
		UploadOnly
	}
}
