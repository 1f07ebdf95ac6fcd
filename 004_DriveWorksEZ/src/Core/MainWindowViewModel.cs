using DriveWorksEZ.Base;
using DriveWorksEZ.Enums;
using DriveWorksEZ.Models;
using DriveWorksEZ.Popups;
using DriveWorksEZ.Screens;
using DriveWorksEZ.UIHelperClasses;
using DriveWorksEZ.Utilities;
using DriveWorksEZ.Wpf.ViewModels;
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using System.Windows;

namespace DriveWorksEZ.Core
{
    /// <summary>
    /// The main window's view model: the active popup, the notification above it, the busy text.
    /// </summary>
    [Export]
    public class MainWindowViewModel : ViewModelBase, IPartImportsSatisfiedNotification
    {
        private PopupViewModel _ActivePopup;
        private NotificationPopupViewModel _ActiveNotification;
        private bool _HasUnsavedChanges;
        private BusyPopupType _BusyPopupType;

        [Import]
        private NotificationPopupViewModel NotificationPopupViewModel { get; set; }

        [Import]
        private NewProjectViewModel NewProjectViewModel { get; set; }

        [Import]
        private ProjectPropertiesViewModel ProjectPropertiesViewModel { get; set; }

        [Import]
        private CommunicationSetupViewModel CommunicationSetupViewModel { get; set; }

        [Import]
        private SearchViewModel SearchViewModel { get; set; }

        [Import]
        private RenamePopupViewModel RenamePopupViewModel { get; set; }

        [Import]
        private ImportExportSubroutineViewModel ImportExportSubroutineViewModel { get; set; }

        [Import]
        private UploadViewModel UploadViewModel { get; set; }

        [Import]
        private AddRemoveUserViewModel AddRemoveUserViewModel { get; set; }

        [Import]
        private AboutViewModel AboutViewModel { get; set; }

        [Import]
        private UpdateViewModel UpdateViewModel { get; set; }

        [Import]
        private ExportViewModel ExportViewModel { get; set; }

        [Import]
        private IDriveStateEngine DriveStateEngine { get; set; }

        /// <summary>
        /// The popup on show, or null; the main window picks its view by the view model's type.
        /// </summary>
        public PopupViewModel ActivePopup
        {
            get { return _ActivePopup; }
            set { SetProperty(ref _ActivePopup, value); }
        }

        /// <summary>
        /// The notification on show, or null; it shows above the active popup, which stays open beneath it.
        /// </summary>
        public NotificationPopupViewModel ActiveNotification
        {
            get { return _ActiveNotification; }
            private set { SetProperty(ref _ActiveNotification, value); }
        }

        /// <summary>
        /// True while the open project has changes not yet saved.
        /// </summary>
        public bool HasUnsavedChanges
        {
            get { return _HasUnsavedChanges; }
            set { SetProperty(ref _HasUnsavedChanges, value); }
        }

        public BusyPopupType BusyPopupType
        {
            get { return _BusyPopupType; }
            set
            {
                if (SetProperty(ref _BusyPopupType, value))
                {
                    FirePropertyChanged(nameof(BusyText));
                }
            }
        }

        /// <summary>
        /// The text shown while the session is busy.
        /// </summary>
        public string BusyText
        {
            get
            {
                switch (BusyPopupType)
                {
                    case BusyPopupType.LoadProject:
                        return CultureManager.GetLocalizedString("Busy_Loading");
                    case BusyPopupType.Connect:
                        return CultureManager.GetLocalizedString("Busy_Connecting");
                    case BusyPopupType.Disconnect:
                        return CultureManager.GetLocalizedString("Busy_Disconnecting");
                    case BusyPopupType.Compile:
                        return CultureManager.GetLocalizedString("Busy_Compiling");
                    case BusyPopupType.Download:
                        return CultureManager.GetLocalizedString("Busy_Downloading");
                    case BusyPopupType.EraseDriveProgram:
                        return CultureManager.GetLocalizedString("Busy_Erasing_Body");
                    case BusyPopupType.EraseAndResetDriveProgram:
                        return CultureManager.GetLocalizedString("Busy_ErasingAndResetting_Body");
                    default:
                        return CultureManager.GetLocalizedString("Busy_PleaseWait");
                }
            }
        }

        /// <summary>
        /// Raised with the path of a project file that was opened while the program ran.
        /// </summary>
        public event EventHandler<string> RecievedFileToOpen;

        /// <summary>
        /// Raised with the project the New Project popup made.
        /// </summary>
        public event EventHandler<ProjectInfo> ProjectInfoCreated;

        public void OnImportsSatisfied()
        {
            NewProjectViewModel.ProjectInfoCreated += OnProjectInfoCreated;
            // The popups the drive state engine raises reach the user.
            DriveStateEngine.NotificationPopupEvent += (sender, type) => ShowNotificationPopup(type);
            DriveStateEngine.CustomNotificationPopupEvent += (sender, args) => ShowNotificationPopup(args);
        }

        /// <summary>
        /// Joins the programming screen to the popups: its requests show them, and their results go back to it.
        /// </summary>
        public void Join(ProgrammingViewModel screen)
        {
            screen.OpenNewProjectPopup += ShowNewProjectPopup;
            screen.OpenProjectPropertiesPopup += ShowProjectPropertiesPopup;
            screen.OpenConnectionSettingsPopup += ShowConnectionSettingsPopup;
            screen.OpenSearchPopupRequested += ShowSearchPopup;
            screen.OpenUploadPopup += ShowUploadPopup;
            screen.OpenAboutDwezPopup += ShowAboutPopup;
            screen.CheckForUpdatesRequest += ShowCheckForUpdatesPopup;
            screen.RenamePopup += ShowRenamePopup;
            screen.SubroutinePopup += ShowSubroutinePopup;
            screen.OpenAddNewUserPopup += ShowAddUserPopup;
            screen.OpenRemoveUserPopup += ShowRemoveUserPopup;
            screen.OpenExportPopup += ShowExportPopup;
            screen.OpenExcelExportPopup += ShowExcelExportPopup;

            // A new project replaces the open one once that is closed.
            ProjectInfoCreated += async (sender, projectInfo) =>
            {
                if (!Session.IsProjectOpen || await screen.TryCloseProject())
                {
                    screen.CreateNewProject(projectInfo);
                }
            };
            SearchViewModel.SearchRequested += screen.ProgrammingViewModel_SearchCommand;
            UploadViewModel.UploadRequested += screen.Decompile;
            ImportExportSubroutineViewModel.SaveOrLoadRequested += (fileName, directory, isExport) =>
                ProgrammingScreen.ExecuteSaveOrLoadSubroutine(fileName, directory, screen.ActivePage as SubroutinePage, isExport);
        }

        /// <summary>
        /// Shows the notification popup of the given type; its answer is not awaited.
        /// </summary>
        public void ShowNotificationPopup(NotificationPopupType type)
        {
            ShowNotificationPopup(new NotificationPopupEventArgs(type));
        }

        public void ShowNotificationPopup(NotificationPopupEventArgs args)
        {
            NotificationPopupViewModel.BuildNotificationPopup(args);
            ActiveNotification = NotificationPopupViewModel;
        }

        /// <summary>
        /// Shows the notification popup of the given type and completes with the button the user pressed.
        /// </summary>
        public Task<MessageBoxResult> WaitForNotificationPopup(NotificationPopupType type)
        {
            // The awaiting code resumes outside the button's click.
            var answer = new TaskCompletionSource<MessageBoxResult>(TaskCreationOptions.RunContinuationsAsynchronously);
            ShowNotificationPopup(type);
            // Subscribed after the build, which removes the listeners of the popup before.
            NotificationPopupViewModel.NotificationClosed += (sender, result) => answer.TrySetResult(result);
            return answer.Task;
        }

        /// <summary>
        /// Shows the New Project popup (the handler of the programming screen's OpenNewProjectPopup).
        /// </summary>
        public void ShowNewProjectPopup(object sender, EventArgs e)
        {
            NewProjectViewModel.Initialize();
            ActivePopup = NewProjectViewModel;
        }

        // The handlers of the programming screen's Open...Popup events; each popup's result comes back through the
        // events of its view model.

        public void ShowProjectPropertiesPopup(object sender, EventArgs e) => Show(ProjectPropertiesViewModel);

        public void ShowConnectionSettingsPopup(object sender, EventArgs e) => Show(CommunicationSetupViewModel);

        public void ShowSearchPopup(object sender, EventArgs e) => Show(SearchViewModel);

        public void ShowUploadPopup(object sender, EventArgs e) => Show(UploadViewModel);

        public void ShowAboutPopup(object sender, EventArgs e) => Show(AboutViewModel);

        public void ShowCheckForUpdatesPopup(object sender, EventArgs e) => Show(UpdateViewModel);

        public void ShowRenamePopup(object sender, RenamePopupEventArgs e)
        {
            RenamePopupViewModel.Initialize(e);
            ActivePopup = RenamePopupViewModel;
        }

        /// <summary>
        /// Shows the subroutine popup: export of the current subroutine page when true, import when false.
        /// </summary>
        public void ShowSubroutinePopup(object sender, bool isExport)
        {
            ImportExportSubroutineViewModel.IsExport = isExport;
            Show(ImportExportSubroutineViewModel);
        }

        public void ShowAddUserPopup(object sender, EventArgs e)
        {
            AddRemoveUserViewModel.Initialize(false);
            ActivePopup = AddRemoveUserViewModel;
        }

        public void ShowRemoveUserPopup(object sender, EventArgs e)
        {
            AddRemoveUserViewModel.Initialize(true);
            ActivePopup = AddRemoveUserViewModel;
        }

        /// <summary>
        /// Shows the PDF export of the project report; the sender is the programming screen's view model.
        /// </summary>
        public void ShowExportPopup(object sender, EventArgs e)
        {
            ExportViewModel.Initialize(sender, false);
            ActivePopup = ExportViewModel;
        }

        public void ShowExcelExportPopup(object sender, EventArgs e)
        {
            ExportViewModel.Initialize(sender, true);
            ActivePopup = ExportViewModel;
        }

        private void Show(PopupViewModel popup)
        {
            popup.Initialize();
            ActivePopup = popup;
        }

        /// <summary>
        /// Takes the given popup off the screen.
        /// </summary>
        public void ClosePopup(PopupViewModel popup)
        {
            if (popup == ActiveNotification)
            {
                ActiveNotification = null;
            }
            else
            {
                ActivePopup = null;
            }
        }

        /// <summary>
        /// Hands on a project file that a second start of the program was given.
        /// </summary>
        public void ReceiveFileToOpen(string path)
        {
            RecievedFileToOpen?.Invoke(this, path);
        }

        private void OnProjectInfoCreated(object sender, ProjectInfo projectInfo)
        {
            NewProjectViewModel.CloseCommand.Execute(null);
            ProjectInfoCreated?.Invoke(this, projectInfo);
        }
    }
}
