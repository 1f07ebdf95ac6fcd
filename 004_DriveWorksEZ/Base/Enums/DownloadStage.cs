/*
 * Steps a download reports through IDriveStateEngine.DownloadDescriptionChanged.
 */
namespace DriveWorksEZ.Enums
{
	public enum DownloadStage
	{
		Verifying,
		DeleteProgram,
		Parameters,
		Upload,
		Connector,
		Program
	}
}
