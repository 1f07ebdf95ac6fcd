using DriveWorksEZ.Updater;
using Peltebex.Web.Common;
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;

namespace DriveWorksEZ.Base
{
	[InheritedExport]
	public interface IUpdateEngine
	{
		/// <summary>
		/// Raised for each part of an installer received, with the percent done and the speed.
		/// </summary>
		event EventHandler<DownloadProgressEventArgs> DownloadProgressUpdated;

		/// <summary>
		/// Asks the server whether a version newer than the request's exists; null when the call fails.
		/// </summary>
		Task<UpdateInformation> CheckForUpdateAsync(UpdateRequest request);

		/// <summary>
		/// Gets the name and address of the newest installer; null when the call fails.
		/// </summary>
		Task<DownloadInformation> GetDownloadInformationAsync(UpdateRequest request);

		/// <summary>
		/// Downloads the installer to a temporary file and sets its TempInstallerPath; a file short of the
		/// length the server announced is deleted.
		/// </summary>
		Task<UpdateDownloadResult> DownloadInstallerAsync(DownloadInformation information);

		/// <summary>
		/// Tells the server that the download of the request's Guid succeeded; true when the server recorded it.
		/// </summary>
		Task<bool> VerifyDownloadAsync(UpdateRequest request);
	}
}
