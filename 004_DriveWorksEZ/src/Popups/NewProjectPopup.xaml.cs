/*
 * Lets the user name and place a new project: the popup focuses the name box once loaded, and the
 * exported view model holds the ProjectInfo it edits. Initialize builds a fresh ProjectInfo from
 * the saved settings and picks a drive model, whose setter refills the platform list and the two
 * availability flags. CreateProject checks the name and paths, asks for confirmation where needed
 * and ensures the directory exists, then runs InitProjectCommand, which raises ProjectInfoCreated
 * with the edited ProjectInfo. Initialize has to run before the DriveModel setter or the browse
 * command, because both dereference ProjectInfo without a null check.
 */
using DriveWorksEZ.Models;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DriveWorksEZ.Popups
{
    /// <summary>
    /// Interaction logic for NewProjectPopup.xaml
    /// </summary>
    public partial class NewProjectPopup : UserControl
    {
        public NewProjectPopup()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Gives keyboard focus to the ProjectName box once the control has loaded.
        /// </summary>
        private void NewProjectWindowLoaded(object sender, RoutedEventArgs e)
        {
            Keyboard.Focus(ProjectName);
        }
    }

    [Export]
    public class NewProjectViewModel : Core.PopupViewModel
    {
        private ProjectInfo _ProjectInfo;
        /// <summary>
        /// Gets or sets the current project.
        /// </summary>
        public ProjectInfo ProjectInfo
        {
            get { return _ProjectInfo; }
            set
            {
                SetProperty(ref _ProjectInfo, value);
            }
        }

        /// <summary>
        /// Gets the command to open up the folder browser.
        /// </summary>
        public ICommand BrowseForDirectoryCommand { get; private set; }

        /// <summary>
        /// Gets the command to create a new project.
        /// </summary>
        public ICommand CreateProjectCommand { get; private set; }

        /// <summary>
        /// Gets the command to initialize the project.
        /// </summary>
        public ICommand InitProjectCommand { get; private set; }

        private string _DriveModel;
        /// <summary>
        /// Gets or sets the drive model of the connected inverter.
        /// </summary>
        public string DriveModel
        {
            // Reads through to ProjectInfo rather than the backing field, so it returns null until
            // Initialize has created a ProjectInfo.
            get { return ProjectInfo?.DriveModel; }
            set
            {
                SetProperty(ref _DriveModel, value);
                ProjectInfo.DriveModel = value;
                // Selecting a model replaces the platform list and picks the highest platform by
                // number; an empty list gives no platform.
                DriveModelPlatforms = Session.PlatformCollection[value];
                // Entries are compared as integers, so for {"3","10"} the value "10" wins, where a
                // string comparison would pick "3". A non-numeric entry makes int.Parse throw.
                ProjectInfo.SelectedPlatform = DriveModelPlatforms.MaxBy(int.Parse);
            }
        }

        private System.Collections.Generic.IList<string> _DriveModelPlatforms;
        /// <summary>
        /// Gets or sets all the platforms that can be selected.
        /// </summary>
        public System.Collections.Generic.IList<string> DriveModelPlatforms
        {
            get { return _DriveModelPlatforms; }
            set
            {
                SetProperty(ref _DriveModelPlatforms, value);
                // For a null or empty list both flags become false; for one entry only
                // PlatformsAvailable is true; for two or more entries both are true.
                PlatformsAvailable = value != null && value.Count > 0;
                MultiplePlatformsAvailable = value != null && value.Count > 1;
            }
        }

        private bool _PlatformsAvailable;
        /// <summary>
        /// Gets or sets whether any platforms are available for the current selection.
        /// </summary>
        public bool PlatformsAvailable
        {
            get { return _PlatformsAvailable; }
            set
            {
                SetProperty(ref _PlatformsAvailable, value);
                FirePropertyChanged("PlatformsAvailable");
            }
        }

        private bool _MultiplePlatformsAvailable;
        /// <summary>
        /// Gets or sets whether multiple platforms are available for the current selection.
        /// </summary>
        public bool MultiplePlatformsAvailable
        {
            get { return _MultiplePlatformsAvailable; }
            set
            {
                SetProperty(ref _MultiplePlatformsAvailable, value);
                FirePropertyChanged("MultiplePlatformsAvailable");
            }
        }

        /// <summary>
        /// Raised by InitProject with the same ProjectInfo instance that the popup edited.
        /// </summary>
        public event System.EventHandler<ProjectInfo> ProjectInfoCreated;

        /// <summary>
        /// Initializes a new instance of the <see cref="NewProjectViewModel"/> class.
        /// </summary>
        public NewProjectViewModel()
        {
            BrowseForDirectoryCommand = new DmcLib.Wpf.Commands.RelayCommand(a => BrowseForDirectory());
            // The create command is enabled only while CanCreateProject returns true.
            CreateProjectCommand = new DmcLib.Wpf.Commands.RelayCommand(a => CreateProject(), CanCreateProject);
            InitProjectCommand = new DmcLib.Wpf.Commands.AsyncRelayCommand(a => InitProject());
        }

        public override void Initialize()
        {
            base.Initialize();
            // Each call replaces ProjectInfo with a new instance, so values entered earlier are
            // discarded.
            ProjectInfo = new ProjectInfo();

            // An empty setting is replaced by a folder under the user's Personal folder, named by
            // the localized application name, and that path is written back into the settings.
            if (string.IsNullOrEmpty(Properties.Settings.Default.ProjectDirectory))
            {
                Properties.Settings.Default.ProjectDirectory = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), Utilities.CultureManager.GetLocalizedString("ApplicationName"));
                ProjectInfo.Directory = Properties.Settings.Default.ProjectDirectory;
            }
            else
            {
                ProjectInfo.Directory = Properties.Settings.Default.ProjectDirectory;
            }
            ProjectInfo.DriveModel = Properties.Settings.Default.DriveModel;
            // If the directory cannot be created, a notification is shown and Initialize stops
            // before a drive model or platform list is chosen.
            try
            {
                if (!System.IO.Directory.Exists(ProjectInfo.Directory))
                {
                    System.IO.Directory.CreateDirectory(ProjectInfo.Directory);
                }
            }
            catch (System.Exception)
            {
                MainWindowViewModel?.ShowNotificationPopup(Base.NotificationPopupType.CreateDirectoryFailed);
                return;
            }

            // Picks the database name that ends with the saved model, falling back to the first
            // name, or null when there are none. The setter writes this choice into
            // ProjectInfo.DriveModel, which the lookup below then reads.
            DriveModel = Session.DatabaseNames.FirstOrDefault(d => d.EndsWith(Properties.Settings.Default.DriveModel)) ?? Session.DatabaseNames.FirstOrDefault();
            DriveModelPlatforms = Session.PlatformCollection[ProjectInfo.DriveModel];
            ProjectInfo.SelectedPlatform = DriveModelPlatforms.MaxBy(int.Parse);
        }

        /// <summary>
        /// Opens up the folder browser dialog to select a new location for the project.
        /// </summary>
        private void BrowseForDirectory()
        {
            using System.Windows.Forms.FolderBrowserDialog f = new System.Windows.Forms.FolderBrowserDialog() { SelectedPath = ProjectInfo.Directory };
            // Only OK changes anything. The choice is stored as LastUsedDirectory, not the
            // ProjectDirectory setting that Initialize reads.
            if (f.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                ProjectInfo.Directory = f.SelectedPath;
                Properties.Settings.Default.LastUsedDirectory = f.SelectedPath;
            }
        }

        /// <summary>
        /// Validates the project settings and initializes the project.
        /// </summary>
        private void CreateProject()
        {
            // Stays null if Path.Combine rejects the directory or name, which the exception flag
            // then reports as an invalid name.
            string combinedPath = null;
            bool exception = false;
            try
            {
                // For example, name "Test" in directory "C:\P" gives "C:\P\Test.Q2DProj".
                combinedPath = System.IO.Path.Combine(ProjectInfo.Directory, ProjectInfo.Name + ".Q2DProj");
            }
            catch (System.ArgumentException)
            {
                exception = true;
            }

            // Also rejects names containing any character that is invalid in file names, such as
            // "a:b".
            if (exception || ProjectInfo.Name.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0)
            {
                MainWindowViewModel?.ShowNotificationPopup(Base.NotificationPopupType.InvalidProjectName);
                return;
            }
            // A missing directory only prompts; answering Yes continues, and the directory is
            // created further down.
            if (!System.IO.Directory.Exists(ProjectInfo.Directory))
            {
                if (System.Windows.Forms.MessageBox.Show(string.Format(Utilities.CultureManager.GetLocalizedString("CreateProject_DirectoryNotFound_Text"), combinedPath),
                    Utilities.CultureManager.GetLocalizedString("CreateProject_DirectoryNotFound_Caption"), System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.No)
                {
                    return;
                }
            }
            // An existing project file asks for confirmation to overwrite; Yes lets creation
            // continue.
            if (!string.IsNullOrEmpty(combinedPath) && System.IO.File.Exists(combinedPath))
            {
                if (System.Windows.Forms.MessageBox.Show(string.Format(Utilities.CultureManager.GetLocalizedString("CreateProject_Overwrite_Text"), combinedPath),
                    Utilities.CultureManager.GetLocalizedString("CreateProject_Overwrite_Question"), System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.No)
                {
                    return;
                }
            }
            // A folder that already carries the project file's full name blocks creation without
            // any prompt.
            if(System.IO.Directory.Exists(combinedPath))
            {
                MainWindowViewModel?.ShowNotificationPopup(Base.NotificationPopupType.ProjectNameFolderMatch);
                return;
            }
            try
            {
                // Succeeds without change when the directory already exists. Only I/O and access
                // errors are caught here; other exceptions propagate.
                System.IO.Directory.CreateDirectory(ProjectInfo.Directory);
            }
            catch (System.Exception e) when (e is System.IO.IOException || e is System.UnauthorizedAccessException)
            {
                MainWindowViewModel?.ShowNotificationPopup(Base.NotificationPopupType.CreateDirectoryFailed);
                return;
            }
            // Passes control to the asynchronous command, which raises ProjectInfoCreated.
            InitProjectCommand.Execute(null);
        }

        /// <summary>
        /// Raises the event that the project info has been created.
        /// </summary>
        private void InitProject()
        {
            // Raised with this view model as the sender and the current ProjectInfo as the event
            // argument.
            DmcLib.Events.EventHelper.FireEvent(this, ProjectInfoCreated, ProjectInfo);
        }

        /// <summary>
        /// All three must hold: a non-empty name, a non-empty drive model and a SoftwareId above
        /// zero. A null ProjectInfo or Properties makes the lifted comparison false, so the command
        /// stays disabled.
        /// </summary>
        private bool CanCreateProject(object p)
        {
            if (!string.IsNullOrEmpty(ProjectInfo?.Name))
            {
                if(!string.IsNullOrEmpty(ProjectInfo?.DriveModel))
                {
                    if (ProjectInfo?.Properties?.SoftwareId > 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
