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
            // Each request shows its popup; the popup's result comes back through the events of its view model.
            screen.OpenNewProjectPopup += (sender, e) => Show(NewProjectViewModel);
            screen.OpenProjectPropertiesPopup += (sender, e) => Show(ProjectPropertiesViewModel);
            screen.OpenConnectionSettingsPopup += (sender, e) => Show(CommunicationSetupViewModel);
            screen.OpenSearchPopupRequested += (sender, e) => Show(SearchViewModel);
            screen.OpenUploadPopup += (sender, e) => Show(UploadViewModel);
            screen.OpenAboutDwezPopup += (sender, e) => Show(AboutViewModel);
            screen.CheckForUpdatesRequest += (sender, e) => Show(UpdateViewModel);
            screen.RenamePopup += (sender, e) => Show(RenamePopupViewModel, () => RenamePopupViewModel.Initialize(e));
            // Export of the current subroutine page when true, import when false.
            screen.SubroutinePopup += (sender, isExport) =>
            {
                ImportExportSubroutineViewModel.IsExport = isExport;
                Show(ImportExportSubroutineViewModel);
            };
            screen.OpenAddNewUserPopup += (sender, e) => Show(AddRemoveUserViewModel, () => AddRemoveUserViewModel.Initialize(false));
            screen.OpenRemoveUserPopup += (sender, e) => Show(AddRemoveUserViewModel, () => AddRemoveUserViewModel.Initialize(true));
            // The PDF or Excel export of the project report; the sender is the programming screen's view model.
            screen.OpenExportPopup += (sender, e) => Show(ExportViewModel, () => ExportViewModel.Initialize(sender, false));
            screen.OpenExcelExportPopup += (sender, e) => Show(ExportViewModel, () => ExportViewModel.Initialize(sender, true));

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
        /// Sets the popup up (by its own Initialize unless given another) and shows it.
        /// </summary>
        private void Show(PopupViewModel popup, Action initialize = null)
        {
            (initialize ?? popup.Initialize)();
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
