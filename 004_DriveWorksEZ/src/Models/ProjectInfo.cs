using DriveWorksEZ.Base.Serialize;
using DriveWorksEZ.Core;
using System;

namespace DriveWorksEZ.Models
{
    /// <summary>
    /// A project: its file name and folder, drive model and platform, and properties.
    /// </summary>
    public class ProjectInfo : BindableBase
    {
        private string _Directory;
        private string _SelectedPlatform;

        /// <summary>
        /// The project's name, which is also its file name without the extension.
        /// </summary>
        public string Name { get; set; }

        public string Directory
        {
            get { return _Directory; }
            set { SetProperty(ref _Directory, value); }
        }

        public string DriveModel { get; set; }

        public string SelectedPlatform
        {
            get { return _SelectedPlatform; }
            set { SetProperty(ref _SelectedPlatform, value); }
        }

        public ProjectProperties Properties { get; set; } = new ProjectProperties();

        /// <summary>
        /// True for a project read from the older file format.
        /// </summary>
        public bool LegacyProject { get; set; }

        /// <summary>
        /// When the project was last changed.
        /// </summary>
        public DateTime LastChangeTime { get; set; }

        /// <summary>
        /// The drive's status registers the project was made for.
        /// </summary>
        public ProjectSpecialParameters SpecialParameters { get; set; }
    }
}
