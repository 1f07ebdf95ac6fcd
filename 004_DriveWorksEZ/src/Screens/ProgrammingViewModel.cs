/*
 * Holds the bindable state of the programming screen's view model, one part of a partial class,
 * and keeps derived values consistent with it. The service and view-model members marked [Import]
 * are filled in by MEF composition. Most properties store a backing field through SetProperty, or
 * read and write Settings.Default and save at once, and they raise change notifications for any
 * computed properties that depend on them. Computed properties such as IsUploadEnabled,
 * MemoryUsage and MaxAllowedConnections are worked out again on each read from Session, the
 * imported engines and the connection limits. Commands and events are only declared here; their
 * handlers are attached to these members.
 */
using DriveWorksEZ.Base;
using DriveWorksEZ.Base.Data;
using DriveWorksEZ.Core;
using DriveWorksEZ.CustomControls;
using DriveWorksEZ.Enums;
using DriveWorksEZ.Models;
using DriveWorksEZ.Popups;
using DriveWorksEZ.Properties;
using DriveWorksEZ.UIHelperClasses;
using DriveWorksEZ.Updater;
using DriveWorksEZ.Utilities;
using DriveWorksEZ.Wpf.ViewModels;
using DriveWorksEZ.Wpf.Views;
using DmcLib;
using DmcLib.Threading;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Diagrams;
using DmcLib.Logging;
using System.IO;
using RadioButton = System.Windows.Controls.RadioButton;
using DockPanel = Telerik.Windows.Controls.DockPanel;
using Path = System.IO.Path;
using System.Windows.Forms;
using Keyboard = System.Windows.Input.Keyboard;
using DriveWorksEZ.Enums;
using EventLog = DmcLib.Logging.EventLog;

namespace DriveWorksEZ.Screens {
    [Export]
    public partial class ProgrammingViewModel : ScreenViewModel {
        #region Variables

        #region Import

        /// <summary>
        /// The imported members stay null until MEF composes this instance, so getters that read
        /// them before composition must guard against null. MemoryUsage and ConnectionMethod do
        /// this; SimulationControlsEnabled and IsUploadEnabled do not.
        /// </summary>
        [Import] private IParameterEngine ParameterEngine { get; set; }
        [Import] private IDatabaseEngine DatabaseEngine { get; set; }
        [Import] private ICommunicationEngine CommunicationEngine { get; set; }
        [Import] private IDriveStateEngine DriveStateEngine { get; set; }
        [Import] private ICompilationEngine CompilationEngine { get; set; }
        [Import] private IOutputConsole OutputConsole { get; set; }
        [Import] private SearchViewModel SearchViewModel { get; set; }
        [Import] private CommunicationSetupViewModel CommunicationSetupViewModel { get; set; }
        /// <summary>
        /// These two imports are protected with a private setter: derived types can read them, but
        /// only composition assigns them.
        /// </summary>
        [Import] protected AddRemoveUserViewModel AddRemoveUserViewModel { get; private set; }
        [Import] protected ProjectPropertiesViewModel ProjectPropertiesViewModel { get; private set; }
        [Import] private IUpdateEngine _UpdateEngine { get; set; }

        #endregion Import

        #region BlockProperties

        /// <summary>
        /// The auto-update progress properties have private setters, so only this class changes
        /// them; bindings observe them through SetProperty notifications.
        /// </summary>
        public bool AutoUpdateInProgress {
            get => _AutoUpdateInProgress;
            private set => SetProperty(ref _AutoUpdateInProgress, value);
        }

        public double AutoUpdatePercent {
            get => _AutoUpdatePercent;
            private set => SetProperty(ref _AutoUpdatePercent, value);
        }

        public string DownloadSpeed {
            get => _DownloadSpeed;
            private set => SetProperty(ref _DownloadSpeed, value);
        }

        /// <summary>
        /// SecondaryUsersVisibility has no backing field and is computed from PrimaryUserName, so
        /// it must be re-announced each time the name changes.
        /// </summary>
        public string PrimaryUserName {
            get => _primaryUserName;
            set {
                SetProperty(ref _primaryUserName, value);
                FirePropertyChanged(nameof(SecondaryUsersVisibility));
            }
        }

        /// <summary>
        /// The secondary-user list is shown only when StaticMethods.IsProUser accepts the primary
        /// user name; otherwise it collapses.
        /// </summary>
        public Visibility SecondaryUsersVisibility => !StaticMethods.IsProUser(PrimaryUserName)
            ? Visibility.Collapsed
            : Visibility.Visible;

        public SynchronizedObservableCollection<string> SecondaryUserNames {
            get => _secondaryUserNames;
            set => SetProperty(ref _secondaryUserNames, value);
        }

        /// <summary>
        /// This property is write-only and stores nothing here; it writes straight into Session, so
        /// assigning it while Session is null throws a NullReferenceException.
        /// </summary>
        public string UserToRemove {
            set => Session.UserToRemove = value;
        }

        /// <summary>
        ///     The index of the currently selected user in the user list.
        /// </summary>
        public int SelectedUserIndex {
            get => _SelectedUserIndex;
            set => SetProperty(ref _SelectedUserIndex, value);
        }

        public string SystemVersion {
            get => _SystemVersion;
            set => SetProperty(ref _SystemVersion, value);
        }

        /// <summary>
        /// IsDriveEraseEnabled, IsUploadEnabled and SimulationControlsEnabled all read IsConnected
        /// without keeping a field, so each must be re-announced here or bindings keep stale
        /// values.
        /// </summary>
        public bool IsConnected {
            get => _IsConnected;
            set {
                SetProperty(ref _IsConnected, value);
                FirePropertyChanged(nameof(IsDriveEraseEnabled));
                FirePropertyChanged(nameof(IsUploadEnabled));
                FirePropertyChanged(nameof(SimulationControlsEnabled));
            }
        }

        public bool IsDecompiling { get; set; }

        /// <summary>
        /// This reads CommunicationSetupViewModel without a null check, so it needs the import to
        /// be composed before it is evaluated while connected.
        /// </summary>
        public bool SimulationControlsEnabled =>
            IsConnected && CommunicationSetupViewModel.ConnectionMethod == ConnectionMethod.Simulation;

        /// <summary>
        /// Erasing is offered only while connected with no project open; a null Session disables
        /// it.
        /// </summary>
        public bool IsDriveEraseEnabled =>
            Session != null && IsConnected && !Session.IsProjectOpen;

        /// <summary>
        /// Each evaluation talks to DriveStateEngine twice, so every binding refresh triggers drive
        /// reads. Any read failure is logged and reported as disabled instead of propagating.
        /// </summary>
        public bool IsUploadEnabled {
            get {
                if (Session == null || !IsConnected || Session.IsProjectOpen)
                    return false;

                string userIdAndCustNo;
                try {
                    userIdAndCustNo = DriveStateEngine.ReadUserIdAndCustNo();
                } catch (Exception exception) {
                    EventLog.LogError("Failed read user id and customer number from drive. Exception: {0}", exception);
                    return false;
                }

                bool isPublicProject;
                try {
                    DriveStateEngine.ReadPublicProjectRegister(out isPublicProject);
                } catch (Exception exception) {
                    EventLog.LogError("Failed to read public project register. Exception: {0}", exception);
                    return false;
                }

                // Because && binds tighter than ||, a public project enables upload by itself.
                // Otherwise the primary user must be pro and the drive's owner id must be empty,
                // equal the primary user, be one of the secondary users, or be a non-pro id.
                // Example: not public, pro primary user, drive owned by a different pro user not
                // in the secondary list gives false.
                return isPublicProject || StaticMethods.IsProUser(Session.UserInfo?.PrimaryUser) &&
                       (string.IsNullOrEmpty(userIdAndCustNo) || userIdAndCustNo == (Session.UserInfo.PrimaryUser) ||
                        Session.UserInfo.SecondaryUsers.Contains(userIdAndCustNo) ||
                        !StaticMethods.IsProUser(userIdAndCustNo));
            }
        }

        /// <summary>
        /// Pan and insert-text act as mutually exclusive toggles that also drive ActiveTool.
        /// SetProperty runs first so that when IsInsertTextEnabled is then set to false, its setter
        /// already sees IsPanEnabled true and leaves ActiveTool at Pan. Setting either flag to
        /// false never touches the other, so there is no endless recursion.
        /// </summary>
        public bool IsPanEnabled {
            get => _IsPanEnabled;
            set {
                SetProperty(ref _IsPanEnabled, value);
                // Disable insert text (radio button) if pan is enabled (checkbox)
                if (value) {
                    // If this order were reversed, the nested setter would see both flags false
                    // and reset ActiveTool to Default. The line after it would then not restore
                    // Pan.
                    ActiveTool = ActiveTool.Pan;
                    IsInsertTextEnabled = false;
                } else if (!IsInsertTextEnabled) {
                    // Change back to default tool if both pan and text are disabled
                    ActiveTool = ActiveTool.Default;
                }
            }
        }

        /// <summary>
        /// This mirrors IsPanEnabled: setting it true makes Text the tool and clears pan. The
        /// nested pan setter keeps Text because _IsInsertTextEnabled is already true.
        /// </summary>
        public bool IsInsertTextEnabled {
            get => _IsInsertTextEnabled;
            set {
                SetProperty(ref _IsInsertTextEnabled, value);
                if (value) {
                    ActiveTool = ActiveTool.Text;
                    IsPanEnabled = false;
                } else if (!IsPanEnabled) {
                    // Change back to default tool if both pan and text are disabled
                    ActiveTool = ActiveTool.Default;
                }
            }
        }

        public bool IsCurrentPageSubroutine {
            get => _IsCurrentPageSubroutine;
            set => SetProperty(ref _IsCurrentPageSubroutine, value);
        }

        public bool IsProjectActive {
            get => _IsProjectActive;
            set => SetProperty(ref _IsProjectActive, value);
        }

        /// <summary>
        /// This is a plain auto-property with no change notification, so bindings do not see
        /// updates to it.
        /// </summary>
        public bool IsNewProject { get; set; }

        public ActiveTool ActiveTool {
            get => _ActiveTool;
            set => SetProperty(ref _ActiveTool, value);
        }

        public BlockDiagram ActiveBlockDiagram {
            get => _ActiveBlockDiagram;
            set => SetProperty(ref _ActiveBlockDiagram, value);
        }

        public PageCollection Pages {
            get => _Pages;
            set => SetProperty(ref _Pages, value);
        }

        public SynchronizedObservableCollection<SubroutinePage> SubroutinePages {
            get => _SubroutinePages;
            set => SetProperty(ref _SubroutinePages, value);
        }

        /// <summary>
        /// The derived flags are recomputed from the new page. Comparing Session?.IsProjectOpen to
        /// true treats a null Session as no open project. ActivePageChanged is raised with null
        /// event args after the flags are updated.
        /// </summary>
        public PageBase ActivePage {
            get => _ActivePage;
            set {
                SetProperty(ref _ActivePage, value);
                IsCurrentPageSubroutine = value is SubroutinePage;
                IsProjectActive = value != null && Session?.IsProjectOpen == true;
                ActivePageChanged?.Invoke(this, null);
            }
        }

        /// <summary>
        /// This setter assigns the field directly and raises no change notification for
        /// SelectedTab. Clearing SearchText queues an asynchronous refresh, and this setter also
        /// refreshes synchronously on the UI dispatcher, so the view is refreshed twice.
        /// </summary>
        public object SelectedTab {
            get => _selectedTab;
            set {
                _selectedTab = value;
                SearchText = "";
                System.Windows.Application.Current.Dispatcher.Invoke(
                    () => {
                        try {
                            // Unlike the SearchText refresh, a failure here is logged and then
                            // rethrown through Dispatcher.Invoke to whoever set SelectedTab.
                            TemplateBlocksView?.Refresh();
                        } catch (Exception exception) {
                            EventLog.LogError("Failed to refresh template block view. Exception: {0}", exception);
                            throw;
                        }
                    });
            }
        }

        public SynchronizedObservableCollection<IBlockTab> BlockTabs {
            get => _BlockTabs;
            set => SetProperty(ref _BlockTabs, value);
        }

        public SynchronizedObservableCollection<IBlockSubTab> BlockSubTabs {
            get => _BlockSubTabs;
            set => SetProperty(ref _BlockSubTabs, value);
        }

        /// <summary>
        ///     Filtered map of Escape 1 and Escape 2 blocks from the template db
        /// </summary>
        public SynchronizedObservableCollection<TemplateBlock> TemplateBlocks {
            get => _TemplateBlocks;
            set => SetProperty(ref _TemplateBlocks, value);
        }

        /// <summary>
        /// The refresh is queued with BeginInvoke, so it runs after the current call returns.
        /// Errors there are only logged and do not reach the setter's caller.
        /// </summary>
        public string SearchText {
            get => _SearchText;
            set {
                SetProperty(ref _SearchText, value);
                System.Windows.Application.Current.Dispatcher.BeginInvoke(
                    new Action(
                        () => {
                            try {
                                TemplateBlocksView?.Refresh();
                            } catch (Exception err) {
                                EventLog.LogError("Failed to refresh template blocks view:", err);
                            }
                        }));
            }
        }

        /// <summary>
        /// Only this class replaces the view; consumers bind to it and rely on Refresh after tab or
        /// search changes.
        /// </summary>
        public ICollectionView TemplateBlocksView {
            get => _TemplateBlocksView;
            private set => SetProperty(ref _TemplateBlocksView, value);
        }

        /// <summary>
        /// There is no backing field; the value lives in Settings.Default, is saved on each set,
        /// and is announced by hand because SetProperty is not used.
        /// </summary>
        public bool BlockPropertiesExpanded {
            get => Settings.Default.BlockPropertiesExpanded;
            set {
                Settings.Default.BlockPropertiesExpanded = value;
                Settings.Default.Save();
                FirePropertyChanged(nameof(BlockPropertiesExpanded));
            }
        }

        #endregion BlockProperties

        #region OutputConsole

        /// <summary>
        /// The height is persisted only while the console is expanded and non-zero. Collapsing sets
        /// the height to 0, and this guard keeps that 0 from overwriting the remembered height.
        /// </summary>
        public GridLength ConsoleHeight {
            get => _ConsoleHeight;
            set {
                SetProperty(ref _ConsoleHeight, value);
                if (ConsoleExpanded && value != new GridLength(0)) {
                    Settings.Default.ConsoleHeight = value;
                    Settings.Default.Save();
                }
            }
        }

        /// <summary>
        /// Example: expanding with a saved height of 40 raises it to 100 first, then applies 100.
        /// When collapsing, the current height is saved before ConsoleHeight becomes 0. At that
        /// moment ConsoleExpanded still reads true, so the zero guard in ConsoleHeight is what
        /// keeps the saved value intact.
        /// </summary>
        public bool ConsoleExpanded {
            get => Settings.Default.ConsoleExpanded;
            set {
                if (value) {
                    // When expanding, ensure a minimum console height
                    if (Settings.Default.ConsoleHeight.Value < 100) {
                        Settings.Default.ConsoleHeight = new GridLength(100);
                        Settings.Default.Save();
                    }
                    // While expanding, Settings still says collapsed, so this assignment does not
                    // save the height again inside the ConsoleHeight setter.
                    ConsoleHeight = Settings.Default.ConsoleHeight;
                } else {
                    // When collapsing, save the current console height
                    Settings.Default.ConsoleHeight = new GridLength(ConsoleHeight.Value);
                    Settings.Default.Save();
                    ConsoleHeight = new GridLength(0);
                }
                // The expanded flag is stored last, after the height handling, so the
                // ConsoleHeight setter above still sees the old flag.
                Settings.Default.ConsoleExpanded = value;
                Settings.Default.Save();
                FirePropertyChanged(nameof(ConsoleExpanded));
            }
        }

        /// <summary>
        /// Like the other settings-backed toggles, this is saved immediately and announced by hand.
        /// </summary>
        public bool HeaderExpanded {
            get => Settings.Default.HeaderExpanded;
            set {
                Settings.Default.HeaderExpanded = value;
                Settings.Default.Save();
                FirePropertyChanged(nameof(HeaderExpanded));
            }
        }

        public CompilationStatus CompilationStatus {
            get => _CompilationStatus;
            set => SetProperty(ref _CompilationStatus, value);
        }

        /// Used to enable/disable all monitor controls
        public bool MonitorActive {
            get => _MonitorActive;
            set => SetProperty(ref _MonitorActive, value);
        }

        /// <summary>
        /// Setting this true clears the MonitorActive field directly, which bypasses SetProperty,
        /// so no change notification is raised for MonitorActive.
        /// </summary>
        public bool StopMonitorActive {
            get => _StopMonitorActive;
            set {
                if (value)
                    _MonitorActive = false;
                SetProperty(ref _StopMonitorActive, value);
            }
        }

        /// <summary>
        /// The selected console tab index is persisted across sessions through Settings.Default.
        /// </summary>
        public int ConsoleSelectedTabIndex {
            get => Settings.Default.ConsoleSelectedTabIndex;
            set {
                Settings.Default.ConsoleSelectedTabIndex = value;
                Settings.Default.Save();
                FirePropertyChanged(nameof(ConsoleSelectedTabIndex));
            }
        }

        public SimulationStatus SimulationStatus {
            get => _SimulationStatus;
            set => SetProperty(ref _SimulationStatus, value);
        }

        public string OutputConsoleText {
            get => _OutputConsoleText;
            set => SetProperty(ref _OutputConsoleText, value);
        }

        public SynchronizedObservableCollection<SearchResult> SearchResults {
            get => _SearchResults;
            set => SetProperty(ref _SearchResults, value);
        }

        public ICollectionView SearchResultsView {
            get => _SearchResultsView;
            set => SetProperty(ref _SearchResultsView, value);
        }

        public SynchronizedObservableCollection<ErrorResult> CompilationErrors {
            get => _CompilationErrors;
            set => SetProperty(ref _CompilationErrors, value);
        }

        #endregion OutputConsole

        #region DriveStatus

        public double CpuLoad {
            get => _CpuLoad;
            set => SetProperty(ref _CpuLoad, value);
        }

        /// <summary>
        /// The result is the fraction of connections used against the tighter of the drive's
        /// capacity and the user's allowance. Example: 30 used, drive max 200 and allowed 100 gives
        /// 30/100 = 0.3. If either limit is 0 or less, or the engine is null (the fallback is -1),
        /// it returns 0. Nothing clamps the result above 1.
        /// </summary>
        public decimal MemoryUsage {
            get {
                // The result is computed on each read and no change notification is raised for it,
                // so bindings must be refreshed by whoever changes the underlying counts.
                decimal numberOfUsedParameters = DriveStateEngine?.GetNoOfConnectionParameters() ?? 0;
                decimal numberOfAvailableParameters = DriveStateEngine?.GetMaxSupportedConnections() ?? -1;
                if (numberOfAvailableParameters <= 0 || MaxAllowedConnections <= 0)
                    return 0;
                return numberOfUsedParameters / Math.Min(numberOfAvailableParameters, MaxAllowedConnections);
            }
        }
        /// <summary>
        /// MaxAllowedConnections is derived from both limits, so changing either one re-announces
        /// it.
        /// </summary>
        public int MaxStandardConnections {
            get => _MaxStandardConnections;
            set {
                SetProperty(ref _MaxStandardConnections, value);
                FirePropertyChanged(nameof(MaxAllowedConnections));
            }
        }

        public int MaxProConnections {
            get => _MaxProConnections;
            set {
                SetProperty(ref _MaxProConnections, value);
                FirePropertyChanged(nameof(MaxAllowedConnections));
            }
        }

        public int NumConnections {
            get => _NumConnections;
            set => SetProperty(ref _NumConnections, value);
        }

        /// <summary>
        /// This counts the links of every page's graph and stores the total in NumConnections. When
        /// Pages is null, the count is 0.
        /// </summary>
        private void UpdateConnectionCount() {
            NumConnections = Pages?.Select(p => p.GraphSource)
                .SelectMany(p => p.Links)
                .Count() ?? 0;
        }

        /// <summary>
        ///     Scantime in ms
        /// </summary>
        public int SelectedScanTime {
            // The scan time falls back to 1 when the session, project, properties or scan time is
            // missing.
            get {
                int? selectedScanTime = Session?.ProjectInfo?.Properties?.ScanTime;
                return selectedScanTime ?? 1;
            }
        }

        /// <summary>
        /// The project's own UserID, when present, decides whether the pro or standard limit
        /// applies; otherwise the logged-in primary user decides. A scan-time limit can only lower
        /// that value. Example: standard 200, pro 500, standard project user and scan-time limit
        /// 150 gives 150; without a scan-time limit it gives 200.
        /// </summary>
        public int MaxAllowedConnections {
            get {
                // Without user info there is no allowance at all, and MemoryUsage then reports 0.
                if (Session?.UserInfo == null)
                    return 0;

                int? scanTimeRestrictedConnections = Session?.ProjectInfo?.Properties?.ScanTimeBasedNumberOfConnections;
                var projectUser = Session.ProjectInfo?.Properties?.UserID ?? Session.UserInfo.PrimaryUser;
                var maxAllowedConnections = StaticMethods.IsProUser(projectUser) ? MaxProConnections : MaxStandardConnections;
                return scanTimeRestrictedConnections != null
                    ? Math.Min((int) scanTimeRestrictedConnections, maxAllowedConnections)
                    : maxAllowedConnections;
            }
        }
        #endregion DriveStatus

        #region Connection
        /// <summary>
        /// This falls back to USB when the setup view model has not been composed.
        /// </summary>
        public ConnectionMethod ConnectionMethod => CommunicationSetupViewModel?.ConnectionMethod ?? ConnectionMethod.USB;

        #endregion Connection

        #region Dynamic Help

        /// <summary>
        /// These visibilities are plain strings, not the Visibility enum, and are passed to
        /// bindings as they are.
        /// </summary>
        public string ProgrammingVisibility {
            get => _ProgrammingVisibility;
            set => SetProperty(ref _ProgrammingVisibility, value);
        }

        public string DwezSettingsVisibility {
            get => _DwezSettingsVisibility;
            set => SetProperty(ref _DwezSettingsVisibility, value);
        }

        #endregion Dynamic Help

        #region View Search

        public bool IsSnapToItemsEnabled {
            get => _IsSnapToItemsEnabled;
            set => SetProperty(ref _IsSnapToItemsEnabled, value);
        }

        /// <summary>
        /// An empty value resets to the ApplicationName folder under the user's Personal folder.
        /// Any other value is first checked with Path.GetFullPath, which throws on a malformed
        /// path, before it is stored. This setter changes Settings.Default in memory only and does
        /// not call Save.
        /// </summary>
        public string DefaultDirectory {
            get => _DefaultDirectory;
            set {
                try {
                    if (String.IsNullOrEmpty(value)) {
                        Settings.Default.ProjectDirectory = Path.Combine(
                            Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                            CultureManager.GetLocalizedString("ApplicationName"));

                        SetProperty(ref _DefaultDirectory, Settings.Default.ProjectDirectory);

                    } else {
                        // The result is discarded; the call exists only to throw for invalid paths
                        // before any state changes.
                        Path.GetFullPath(value);

                        SetProperty(ref _DefaultDirectory, value);

                        Settings.Default.ProjectDirectory = value;
                        Settings.Default.LastUsedDirectory = value;
                    }
                } catch(Exception err) {
                    EventLog.LogError("Failed to save project to file. Exception: {0}", err);
                    // On failure the current value is fed back through this setter. If that value
                    // is null or empty, this resets the directory to the default location.
                    DefaultDirectory = _DefaultDirectory;
                }
            }
        }
        #endregion View Search

        public System.Windows.Controls.ContextMenu PageSelectionMenu {
            get => _PageSelectionMenu;
            set => SetProperty(ref _PageSelectionMenu, value);
        }

        public uint UserStepCount {
            get => _UserStepCount;
            set => SetProperty(ref _UserStepCount, value);
        }
        #endregion Variables

        #region Commands

        #region Project

        /// <summary>
        /// The commands have private setters, so they are assigned only inside this class;
        /// UploadParametersCommand alone at 573 can be set from outside.
        /// </summary>
        public ICommand BrowseForDirectoryCommand { get; private set; }
        public ICommand ClearSearchCommand { get; private set; }
        public ICommand NewProjectCommand { get; private set; }
        public ICommand OpenProjectPropertiesCommand { get; private set; }
        public ICommand OpenProjectCommand { get; private set; }
        public ICommand CloseProjectCommand { get; private set; }
        public ICommand ConnectionSettingsCommand { get; private set; }
        public ICommand DistributeHorizontallyCommand { get; private set; }
        public ICommand DistributeVerticallyCommand { get; private set; }
        public ICommand AddPageCommand { get; private set; }
        public ICommand AddSubroutineCommand { get; private set; }
        public ICommand ChangePageCommand { get; private set; }
        public ICommand DeletePageCommand { get; private set; }
        public ICommand RenamePageCommand { get; private set; }
        public ICommand ToggleBlockPropertiesCommand { get; private set; }
        public ICommand TogglePanCommand { get; private set; }
        public ICommand ToggleTextCommand { get; private set; }
        public ICommand OpenSearchPopupCommand { get; private set; }
        public ICommand OpenExportPopupCommand { get; private set; }
        public ICommand OpenExcelExportPopupCommand { get; private set; }
        public ICommand OpenSaveSubroutinePopupCommand { get; private set; }
        public ICommand OpenImportSubroutinePopupCommand { get; private set; }
        public ICommand OpenUploadPopupCommand { get; private set; }
        public ICommand ToggleConsoleCommand { get; private set; }
        public ICommand ToggleHeaderCommand { get; private set; }
        public ICommand NavigableResultClickedCommand { get; private set; }

        #endregion Project

        #region Compile & Drive

        public ICommand ConnectToDriveCommand { get; private set; }
        public ICommand ReverifyConnectionToDriveCommand { get; private set; }
        public ICommand DisconnectFromDriveCommand { get; private set; }
        public ICommand CompileCommand { get; private set; }
        public ICommand DownloadCommand { get; private set; }
        public ICommand DownloadProgramOnlyOverwriteCommand { get; private set; }
        public ICommand DownloadRelatedParametersCommand { get; private set; }
        public ICommand DownloadProgramOverwriteCommand { get; private set; }
        public ICommand DownloadAndMonitorCommand { get; private set; }
        public ICommand DownloadRelatedParametersOverwriteCommand { get; private set; }
        public ICommand DownloadRelatedParametersUploadCommand { get; private set; }
        /// <summary>
        /// Unlike its neighbours, this command has a public setter, so code outside the class may
        /// replace it.
        /// </summary>
        public ICommand UploadParametersCommand { get; set; }
        public ICommand EraseDriveProgramConfirmCommand { get; private set; }
        public ICommand EraseAndResetDriveProgramConfirmCommand { get; private set; }
        public ICommand SimulationStartCommand { get; private set; }
        public ICommand SimulationStopCommand { get; private set; }
        public ICommand SimulationStepCommand { get; private set; }
        public ICommand SimulationResetCommand { get; private set; }
        public ICommand EraseDriveProgramCommand { get; private set; }
        public ICommand EraseAndResetDriveProgramCommand { get; private set; }
        public ICommand WriteParameterValueCommand { get; private set; }
        public ICommand EnterMonitoringModeCommand { get; private set; }
        public ICommand ForceEnterMonitoringModeCommand { get; private set; }
        public ICommand ExitMonitoringModeCommand { get; private set; }
        public ICommand ZoomInCommand { get; private set; }
        public ICommand ZoomOutCommand { get; private set; }
        public ICommand SetParameterValueCommand { get; private set; }

        #endregion Compile & Drive

        #region Dynamic Help

        public ICommand ShowProgrammingDisplayCommand { get; private set; }
        public ICommand ShowDwezSettingsDisplayCommand { get; private set; }

        #endregion Dynamic Help

        public ICommand AddNewUserCommand { get; private set; }
        public ICommand RemoveUserCommand { get; private set; }

        public ICommand OpenHelpCommand { get; private set; }
        public ICommand DeleteSelectionCommand { get; private set; }
        public ICommand GoToPageCommand { get; private set; }
        public ICommand LoadProjectCommand { get; private set; }
        public ICommand ToggleSnapToItemsCommand { get; private set; }
        public ICommand AboutDwezCommand { get; private set; }
        public ICommand EnterSimulatedValue { get; private set; }
        public ICommand EnterRelatedParameterValue { get; private set; }
        public ICommand CheckForUpdatesCommand { get; private set; }

        #endregion Commands

        #region Events

        /// <summary>
        /// ActivePageChanged is raised by the ActivePage setter. The remaining events carry
        /// requests to open popups, so they need a subscriber to have any effect.
        /// </summary>
        public event EventHandler ActivePageChanged;
        public event EventHandler OpenNewProjectPopup;
        public event EventHandler OpenProjectPropertiesPopup;
        public event EventHandler OpenConnectionSettingsPopup;
        public event EventHandler OpenSearchPopupRequested;
        /// <summary>
        /// The argument names which notification popup to show.
        /// </summary>
        public event EventHandler<NotificationPopupType> NotificationPopupEvent;
        public event EventHandler OpenAddNewUserPopup;
        public event EventHandler OpenRemoveUserPopup;

        #endregion Events

        /// <summary>
        /// These hold the subroutine tab and the list of subroutine port descriptions kept for the
        /// block palette.
        /// </summary>
        private IBlockTab subroutineTab;
        private List<SubroutinePortInfo> availableSubroutines;
        // Necessary for automatic linkage of blocks when adding a new data exchange block
        // Should be contained within the "DpAssignmentBlock/05-ADD_DATA_EX"
        private Dictionary<string, TemplateBlock> analogOutputLinkages;

        /// <summary>
        /// These are the backing fields for the notifying properties above. They should be written
        /// through their properties so that change notifications and derived updates still run.
        /// </summary>
        private bool _AutoUpdateInProgress;
        private double _AutoUpdatePercent;
        private string _DownloadSpeed;
        private string _primaryUserName;
        private SynchronizedObservableCollection<string> _secondaryUserNames;
        private string _SystemVersion;
        private bool _IsConnected;
        private bool _IsPanEnabled;
        private bool _IsInsertTextEnabled;
        private bool _IsCurrentPageSubroutine;
        private bool _IsProjectActive;
        private ActiveTool _ActiveTool;
        private BlockDiagram _ActiveBlockDiagram;
        private PageCollection _Pages;
        private SynchronizedObservableCollection<SubroutinePage> _SubroutinePages;
        private PageBase _ActivePage;
        private object _selectedTab;
        private SynchronizedObservableCollection<IBlockTab> _BlockTabs;
        private SynchronizedObservableCollection<IBlockSubTab> _BlockSubTabs;
        private SynchronizedObservableCollection<TemplateBlock> _TemplateBlocks;
        private string _SearchText;
        private ICollectionView _TemplateBlocksView;
        private GridLength _ConsoleHeight;
        private CompilationStatus _CompilationStatus;
        private bool _MonitorActive;
        private bool _StopMonitorActive;
        private string _OutputConsoleText;
        private SynchronizedObservableCollection<SearchResult> _SearchResults;
        private ICollectionView _SearchResultsView;
        private double _CpuLoad;
        private int _MaxStandardConnections;
        private int _MaxProConnections;
        private int _NumConnections;
        private string _DefaultDirectory;
        private System.Windows.Controls.ContextMenu _PageSelectionMenu;
        /// <summary>
        /// These plain fields have no property wrapper and raise no notifications when they change.
        /// </summary>
        private string ProjectToOpen;
        private bool SimulationResetInvoked;
        private bool _IsLoadingProject;
    }
}
