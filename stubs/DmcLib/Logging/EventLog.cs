// Stand-in for the maker's general library (DmcLib): only the members the program calls.
using System;
using System.IO;

namespace DmcLib.Logging
{
	/// <summary>
	/// Appends timestamped lines to a log file under the user's application-data folder.
	/// </summary>
	public static class EventLog
	{
		private static readonly object fileLock = new object();

		public static string LogFilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DriveWorksEZ", "EventLog.txt");

		public static void LogError(string message) => Write("ERROR", message);

		public static void LogError(string format, params object[] args) => Write("ERROR", string.Format(format, args));

		public static void LogWarn(string message) => Write("WARN", message);

		private static void Write(string level, string message)
		{
			try
			{
				lock (fileLock)
				{
					Directory.CreateDirectory(Path.GetDirectoryName(LogFilePath));
					File.AppendAllText(LogFilePath, string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2}{3}", DateTime.Now, level, message, Environment.NewLine));
				}
			}
			catch (IOException)
			{
				// Logging never breaks the caller.
			}
		}
	}
}
