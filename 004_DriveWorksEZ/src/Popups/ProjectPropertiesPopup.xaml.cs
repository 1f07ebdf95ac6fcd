using DmcLib.Wpf.Commands;
using DriveWorksEZ.Models;
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;

namespace DriveWorksEZ.Popups
{
    /// <summary>
    /// Edits the open project's name, folder, drive model, platform and properties.
    /// </summary>
    public partial class ProjectPropertiesPopup : UserControl
    {
        public ProjectPropertiesPopup()
        {
            this.InitializeComponent();
        }
    }

    /// <summary>
    /// Takes the drive model and platform choice of the New Project popup, whose controls it shares.
    /// </summary>
    [Export]
    public class ProjectPropertiesViewModel : NewProjectViewModel
    {
        private bool _IsProjectLocked;

        public ProjectPropertiesViewModel()
        {
            ApplyCommand = new RelayCommand(_ => Apply(), _ => ProjectInfo?.Properties?.SoftwareId > 0 && !string.IsNullOrEmpty(ProjectInfo.Name));
        }

        public bool IsProjectLocked
        {
            get { return _IsProjectLocked; }
            set { SetProperty(ref _IsProjectLocked, value); }
        }

        public ICommand ApplyCommand { get; private set; }

        /// <summary>
        /// Raised on Apply with whether the project is locked.
        /// </summary>
        public event EventHandler<bool> ProjectLocked;

        /// <summary>
        /// Raised on Apply with the edited copy of the project information, which is to replace the open project's.
        /// </summary>
        public event EventHandler<ProjectInfo> ProjectPropertiesSaved;

        /// <summary>
        /// Edits a copy of the open project's information, so that Cancel leaves the project as it was.
        /// </summary>
        public override void Initialize()
        {
            var projectInfo = Copy(Session.ProjectInfo);
            projectInfo.Properties = Copy(Session.ProjectInfo.Properties);
            ProjectInfo = projectInfo;
            Session.PlatformCollection.TryGetValue(projectInfo.DriveModel, out var platforms);
            DriveModelPlatforms = platforms;
        }

        private void Apply()
        {
            CloseCommand.Execute(null);
            ProjectLocked?.Invoke(this, IsProjectLocked);
            ProjectPropertiesSaved?.Invoke(this, ProjectInfo);
        }

        /// <summary>
        /// A new object with the values of the source's settable properties.
        /// </summary>
        private static T Copy<T>(T source) where T : new()
        {
            var copy = new T();
            foreach (var property in typeof(T).GetProperties().Where(p => p.CanRead && p.CanWrite))
            {
                property.SetValue(copy, property.GetValue(source));
            }
            return copy;
        }
    }
}
