using System;

namespace Peltebex.Web.Common
{
    /// <summary>
    /// Information about the download of an update.
    /// </summary>
    public class DownloadInformation
    {
        /// <summary>
        /// Both arguments default to null so the type can be built without parameters.
        /// TempInstallerPath is never set here and stays null until assigned after the download.
        /// </summary>
        public DownloadInformation( string fileName = null, string downloadUrl = null )
        {
            FileName = fileName;
            DownloadUrl = downloadUrl;
        }

        /// <summary>
        /// Gets or sets the name of the download file.
        /// </summary>
        /// <value>The name of the file.</value>
        public String FileName { get; set; }

        /// <summary>
        /// Gets or sets the download URL.
        /// </summary>
        /// <value>The download URL.</value>
        public String DownloadUrl { get; set; }

        /// <summary>
        /// The path of the installation file after download on
        /// the client machine.
        /// </summary>
        public String TempInstallerPath { get; set; }
    }

}
