using System;
using System.IO;

namespace DriveWorksEZ.Base
{
	/// <summary>
	/// The folders the program reads from and writes to.
	/// </summary>
	public static class Directories
	{
		/// <summary>
		/// The per-user folder of the program's own files.
		/// </summary>
		public static string GetAppDirectoryPath()
		{
			var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DriveWorksEZ");
			Directory.CreateDirectory(path);
			return path;
		}

		/// <summary>
		/// The drive-model data shipped beside the program.
		/// </summary>
		public static string GetAppDriveModelsDirectoryPath()
		{
			return Path.Combine(AppContext.BaseDirectory, "DriveModels");
		}

		public static string GetAppHelpDirectoryPath()
		{
			return Path.Combine(GetAppDriveModelsDirectoryPath(), "Help");
		}
	}
}
