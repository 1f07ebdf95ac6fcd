using DriveWorksEZ.Base;
using DriveWorksEZ.Enums;
using DriveWorksEZ.Models;
using DriveWorksEZ.Popups;
using DriveWorksEZ.Utilities;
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
        }

        /// <summary>
        /// Shows the notification popup of the given type; its answer is not awaited.
        /// </summary>
        public void ShowNotificationPopup(NotificationPopupType type)
        {
            NotificationPopupViewModel.BuildNotificationPopup(new NotificationPopupEventArgs(type));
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
            // ProgrammingViewModel.CreateNewProject subscribes here when the programming screen joins the build.
            ProjectInfoCreated?.Invoke(this, projectInfo);
        }
    }
}
