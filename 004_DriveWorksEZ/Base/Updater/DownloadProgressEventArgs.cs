/*
 * Progress of an installer download: the percent as given and the speed as text in KB/s.
 */
using System;

namespace DriveWorksEZ.Updater
{
	/// <summary>
	/// Progress of an installer's download.
	/// </summary>
	public class DownloadProgressEventArgs : EventArgs
	{
		public DownloadProgressEventArgs(double percent, double bytesPerSecond)
		{
			Percent = percent;
			// Example: 20480 bytes per second gives "20.0 KB/s".
			Speed = $"{bytesPerSecond / 1024:0.0} KB/s";
		}

		public double Percent { get; }

		public string Speed { get; }
	}
}
