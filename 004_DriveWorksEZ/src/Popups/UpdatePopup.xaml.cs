/*
 * Checks for a newer version and downloads its installer. Initialize builds one UpdateRequest and
 * asks the update engine. The answer sets Message, ChangeLog and IsUpdateAvailable, and
 * DownloadCommand can run only when an update is available and no download is under way. Download
 * reuses that same request to get the download information, download the installer and confirm the
 * download, then acts on the result. Initialize must therefore complete before a download starts.
 */
using DmcLib.Wpf.Commands;
using DriveWorksEZ.Base;
using DriveWorksEZ.Screens;
using DriveWorksEZ.Updater;
using DriveWorksEZ.Utilities;
using Peltebex.Web.Common;
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DriveWorksEZ.Popups
{
    /// <summary>
    /// Shows whether a newer version exists and downloads its installer.
    /// </summary>
    public partial class UpdatePopup : UserControl
    {
        public UpdatePopup()
        {
            this.InitializeComponent();
        }
    }

    [Export]
    public class UpdateViewModel : Core.PopupViewModel
    {
        /// <summary>
        /// Built anew by each Initialize, with a fresh Guid, and shared by the check and the later
        /// download calls.
        /// </summary>
        private UpdateRequest request;
        private string _Message;
        private string _ChangeLog;
        private bool _IsUpdateAvailable;
        private bool _IsDownloading;

        [Import]
        private IUpdateEngine UpdateEngine { get; set; }

        /// <summary>
        /// The programming screen's view model, whose AutoUpdatePercent and DownloadSpeed show the download's progress.
        /// </summary>
        [Import]
        public ProgrammingViewModel Programming { get; private set; }

        public UpdateViewModel()
        {
            // The command cannot run while IsDownloading is true, so a second click cannot start a
            // second download.
            DownloadCommand = new RelayCommand(async _ => await Download(), _ => IsUpdateAvailable && !IsDownloading);
        }

        public string Message
        {
            get { return _Message; }
            private set { SetProperty(ref _Message, value); }
        }

        public string ChangeLog
        {
            get { return _ChangeLog; }
            private set { SetProperty(ref _ChangeLog, value); }
        }

        public bool IsUpdateAvailable
        {
            get { return _IsUpdateAvailable; }
            private set { SetProperty(ref _IsUpdateAvailable, value); }
        }

        public bool IsDownloading
        {
            get { return _IsDownloading; }
            private set { SetProperty(ref _IsDownloading, value); }
        }

        public ICommand DownloadCommand { get; private set; }

        /// <summary>
        /// Asks the update server about a version newer than this one.
        /// </summary>
        public override async void Initialize()
        {
            base.Initialize();
            // The previous answer is cleared, so a reopened popup shows the wait message until the
            // new check returns.
            IsUpdateAvailable = false;
            ChangeLog = null;
            Message = CultureManager.GetLocalizedString("Busy_PleaseWait");
            // A missing or non-numeric PrimaryUser leaves userId at 0. For example, "abc" gives 0.
            int.TryParse(Session.UserInfo.PrimaryUser, out int userId);
            request = new UpdateRequest(AboutViewModel.ProgramVersion, userId, CultureInfo.CurrentUICulture.Name, Guid.NewGuid());

            var information = await UpdateEngine.CheckForUpdateAsync(request);
            // A null answer means the check itself failed, which is distinct from an answer that
            // no update exists.
            if (information == null)
            {
                Message = CultureManager.GetLocalizedString("Update_CheckForUpdatesFailed_Body");
            }
            else if (!information.IsUpdateAvailable)
            {
                Message = CultureManager.GetLocalizedString("Update_NoUpdate_Body");
            }
            else
            {
                // The message is the localized header, then ": ", then the latest version as the
                // engine reports it.
                Message = CultureManager.GetLocalizedString("Update_Available_Header") + ": " + information.LatestVersion;
                ChangeLog = information.ChangeLog;
                IsUpdateAvailable = true;
            }
        }

        /// <summary>
        /// Downloads the installer with progress, confirms the download to the server, starts the installer and closes
        /// the main window so that it can install.
        /// </summary>
        private async System.Threading.Tasks.Task Download()
        {
            // Setting this disables DownloadCommand for the whole download.
            IsDownloading = true;
            Message = CultureManager.GetLocalizedString("Update_DownloadInProgress");
            var information = await UpdateEngine.GetDownloadInformationAsync(request);
            // Without download information, nothing is downloaded and the result is Failed.
            var result = information == null ? UpdateDownloadResult.Failed : await UpdateEngine.DownloadInstallerAsync(information);
            IsDownloading = false;
            // The popup closes whatever the outcome, before any notification is shown.
            CloseCommand.Execute(null);

            switch (result)
            {
                case UpdateDownloadResult.Downloaded:
                    // The server is told of the download before the installer starts.
                    await UpdateEngine.VerifyDownloadAsync(request);
                    // information is not null here, because a null value gives Failed above and
                    // never Downloaded. UseShellExecute lets the shell open the installer file.
                    Process.Start(new ProcessStartInfo(information.TempInstallerPath) { UseShellExecute = true });
                    Application.Current.MainWindow.Close();
                    break;
                case UpdateDownloadResult.Mismatch:
                    MainWindowViewModel.ShowNotificationPopup(NotificationPopupType.UpdateFileDeletedOnServer);
                    break;
                // Failed, and any other result besides Downloaded and Mismatch, shows the general
                // update-failed notification.
                default:
                    MainWindowViewModel.ShowNotificationPopup(NotificationPopupType.AutoUpdateFailed);
                    break;
            }
        }
    }
}
