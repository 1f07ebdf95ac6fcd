namespace DriveWorksEZ.Updater
{
	/// <summary>
	/// How the download of an installer ended.
	/// </summary>
	public enum UpdateDownloadResult
	{
		Downloaded,
		/// <summary>
		/// The server could not be reached or refused the download.
		/// </summary>
		Failed,
		/// <summary>
		/// The file received does not have the length the server announced; it was deleted.
		/// </summary>
		Mismatch
	}
}
