using System;
using System.Linq;

namespace Peltebex.Web.Common
{
    /// <summary>
    /// Information sent to the client from the server when the client
    /// requests an update.
    /// </summary>
    public class UpdateInformation
    {
        /// <summary>
        /// With all defaults the result reports no update available, and LatestVersion and
        /// ChangeLog are null. Callers should read those two only when IsUpdateAvailable is true,
        /// since nothing here ties them to the flag.
        /// </summary>
        public UpdateInformation(bool isUpdateAvailable = false, string latestVersion = null, string changeLog = null)
        {
            IsUpdateAvailable = isUpdateAvailable;
            LatestVersion = latestVersion;
            ChangeLog = changeLog;
        }

        /// <summary>
        /// Gets or sets a value indicating whether update is available.
        /// </summary>
        /// <value>
        /// <c>true</c> if an update is available; otherwise, <c>false</c>.
        /// </value>
        public Boolean IsUpdateAvailable { get; set; }

        /// <summary>
        /// Gets or sets the latest version.
        /// </summary>
        /// <value>
        /// The latest version that is available.
        /// </value>
        public String LatestVersion { get; set; }

        /// <summary>
        /// Gets or sets the change information.
        /// </summary>
        /// <value>
        /// A string containing information about 
        /// the change.
        /// </value>
        public String ChangeLog { get; set; }
    }
}
