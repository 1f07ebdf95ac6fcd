using DriveWorksEZ.Base.Serialize;
using DriveWorksEZ.Models;
using System.Collections.Generic;

namespace DriveWorksEZ.Data
{
    /// <summary>
    /// What a project file holds.
    /// </summary>
    public class ProjectData
    {
        public ProjectInfo ProjectInfo { get; set; }

        /// <summary>
        /// The pages, each with its serialized diagram and without a graph source.
        /// </summary>
        public List<PageBase> Pages { get; set; } = new List<PageBase>();

        /// <summary>
        /// The parameter values as IParameterEngine.BackupEeprom wrote them; null when the file has none.
        /// </summary>
        public string EepromData { get; set; }

        public DownloadParameters DownloadParameters { get; set; }
    }
}
