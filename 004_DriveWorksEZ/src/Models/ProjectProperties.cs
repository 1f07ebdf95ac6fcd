using DriveWorksEZ.Base.Models;
using System.Collections.Generic;
using System.Linq;

namespace DriveWorksEZ.Models
{
    /// <summary>
    /// The properties of a project that go to the drive with its program.
    /// </summary>
    public class ProjectProperties
    {
        /// <summary>
        /// The application ID; a project needs one above zero.
        /// </summary>
        public int? SoftwareId { get; set; }

        /// <summary>
        /// The user who owns the project; it decides between the pro and the standard limits.
        /// </summary>
        public string UserID { get; set; }

        /// <summary>
        /// A public project may be opened and uploaded by any pro user.
        /// </summary>
        public bool? IsPublicProject { get; set; }

        public bool PublicMessageAlreadyDisplayed { get; set; }

        public int? CompilerMode { get; set; }

        /// <summary>
        /// The scan time in ms.
        /// </summary>
        public int ScanTime { get; set; }

        /// <summary>
        /// The scan times the drive model offers this project's user.
        /// </summary>
        public IEnumerable<IScanTimeConnectionLimit> ScanTimeConnectionLimits { get; set; }

        /// <summary>
        /// The connections the selected scan time allows; null when the drive model limits none at it.
        /// </summary>
        public int? ScanTimeBasedNumberOfConnections =>
            ScanTimeConnectionLimits?.FirstOrDefault(l => l.SelectValue == ScanTime)?.MaxConnections;
    }
}
