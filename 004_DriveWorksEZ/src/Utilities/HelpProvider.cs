using System;
using System.Diagnostics;
using System.IO;

namespace DriveWorksEZ.Utilities
{
    /// <summary>
    /// Opens the drive model's help file.
    /// </summary>
    public static class HelpProvider
    {
        /// <summary>
        /// Opens the help file with the program the shell associates with it, at the topic's anchor when one is given;
        /// nothing happens when the file is not there.
        /// </summary>
        public static void ShowHelpTopic(string topic, string helpFilePath)
        {
            if (!File.Exists(helpFilePath))
            {
                return;
            }

            var uri = new UriBuilder(new Uri(Path.GetFullPath(helpFilePath))) { Fragment = topic ?? string.Empty }.Uri;
            Process.Start(new ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true });
        }
    }
}
