/*
 * Wires the programming screen's commands to their handlers, builds its collections, and handles
 * parameter edits, subroutine import and export, and project saving. Commands come in four kinds:
 * sync commands call a handler directly, event commands raise one of this class's events for the
 * view to act on, async commands await a handler, and busy commands show a busy popup while their
 * action runs on the thread pool. A parameter edit travels from a text box binding (or a parameter
 * object) through SetParameterValue into ParameterEngine, is copied into matching parameters of
 * the TemplateBlocks, and marks the project as changed. SaveProject pauses monitoring, serializes
 * diagrams on the UI thread, gathers project info, an EEPROM backup and download parameters,
 * writes them through FileManager, then recomputes the unsaved flag and resumes monitoring.
 */
using DmcLib.Logging;
using DmcLib.Threading;
using DmcLib.Wpf.Commands;
using DriveWorksEZ.Base;
using DriveWorksEZ.Base.Data;
using DriveWorksEZ.Core;
using DriveWorksEZ.CustomControls;
using DriveWorksEZ.Enums;
using DriveWorksEZ.Models;
using DriveWorksEZ.Popups;
using DriveWorksEZ.UIHelperClasses;
using DriveWorksEZ.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace DriveWorksEZ.Screens
{
    public partial class ProgrammingViewModel : ScreenViewModel
    {
#pragma warning disable CS1998
        public event System.EventHandler<RenamePopupEventArgs> RenamePopup;
        /// <summary>
        /// Each of these is handed to NewEventCommand in InitRelayCommands through a lambda that
        /// returns the event's current delegate.
        /// </summary>
        public event System.EventHandler OpenExportPopup;
        public event System.EventHandler OpenExcelExportPopup;
        public event System.EventHandler<bool> SubroutinePopup;
        public event System.EventHandler OpenAboutDwezPopup;
        public event System.EventHandler OpenUploadPopup;
        public event System.EventHandler CheckForUpdatesRequest;
#pragma warning restore CS1998

        private int _SelectedUserIndex = -1;
        /// <summary>
        /// Held as the strings "Visible" and "Collapsed" rather than Visibility values; the
        /// programming display starts shown and the settings display hidden.
        /// </summary>
        string _ProgrammingVisibility = "Visible";
        string _DwezSettingsVisibility = "Collapsed";
        SynchronizedObservableCollection<ErrorResult> _CompilationErrors = new SynchronizedObservableCollection<ErrorResult>();
        private SimulationStatus _SimulationStatus = SimulationStatus.Stopped;
        /// <summary>
        /// Seeded from the saved user setting, so snapping starts in the state the user last left
        /// it.
        /// </summary>
        bool _IsSnapToItemsEnabled = Properties.Settings.Default.SnapToItemsEnabled;

        uint _UserStepCount = 1;
        /// <summary>
        /// The pattern matches one whole quoted run, from a double quote to the next one with no
        /// quote between; in a "b c" d it matches "b c", so callers can tell which spaces sit
        /// inside quotes.
        /// </summary>
        readonly Regex _findQuoteEscapedSpaces = new Regex("\"[^\"]*\"", RegexOptions.Compiled); // Used to find space characters "outside" of quotations. Need to escape them

        public IDictionary<int, AnalogOutputSelectValue> SendToUndoStack { get; set; } = new Dictionary<int, AnalogOutputSelectValue>();

        /// <summary>
        /// Builds a command that shows the busy popup around an action; canExecute is passed
        /// through unchanged, so a null predicate leaves the command always enabled.
        /// </summary>
        private RelayCommand NewUIBusyCommand(Action action, BusyPopupType type, Predicate<object> canExecute = null)
        {
            return new RelayCommand(
                async _ =>
                {
                    // Busy state is set before the popup type is assigned, and is cleared only
                    // after the awaited background action has finished.
                    SetBusy(BusyPopupType.LoadProject);
                    MainWindowViewModel.BusyPopupType = type;
                    // Task.Run moves the action off the UI thread so the busy popup can render;
                    // the await resumes on the caller's context before UnsetBusy runs.
                    await Task.Run(action);
                    UnsetBusy();
                },
                canExecute);
        }

        /// <summary>
        /// Must run before the view binds to any command property; the constructor calls it first
        /// for that reason.
        /// </summary>
        private void InitRelayCommands()
        {
            BrowseForDirectoryCommand = Utilities.Commands.NewSyncCommand(() => BrowseForDirectory());
            OpenProjectCommand = Utilities.Commands.NewSyncCommand(() => PromptUserToSelectProject());
            AddPageCommand = Utilities.Commands.NewSyncCommand(() => PromptUserForNewPageName());
            AddSubroutineCommand = Utilities.Commands.NewSyncCommand(() => PromptUserForNewSubroutineName());
            ClearSearchCommand = Utilities.Commands.NewSyncCommand(() => ClearSearchText());
            TogglePanCommand = Utilities.Commands.NewSyncCommand(() => TogglePan());
            ToggleTextCommand = Utilities.Commands.NewSyncCommand(() => ToggleInsertText());
            EraseDriveProgramConfirmCommand = Utilities.Commands.NewSyncCommand(() => EraseDriveProgramConfirm());
            EraseAndResetDriveProgramConfirmCommand = Utilities.Commands.NewSyncCommand(() => EraseAndResetDriveProgramConfirm());
            OpenSaveSubroutinePopupCommand = Utilities.Commands.NewSyncCommand(() => OpenSaveSubroutinePopup());
            OpenImportSubroutinePopupCommand = Utilities.Commands.NewSyncCommand(() => OpenImportSubroutinePopup());
            ToggleSnapToItemsCommand = Utilities.Commands.NewSyncCommand(() => ToggleSnapToItems());
            EnterSimulatedValue = Utilities.Commands.NewSyncCommand(value => UpdateSimulatedValueInput(value));
            EnterRelatedParameterValue = Utilities.Commands.NewSyncCommand(value => UpdateRelatedParameterInput(value));
            SetParameterValueCommand = Utilities.Commands.NewSyncCommand(value => UpdateParameterInput(value));
            ShowProgrammingDisplayCommand = Utilities.Commands.NewSyncCommand(() => ShowProgrammingDisplay());
            ShowDwezSettingsDisplayCommand = Utilities.Commands.NewSyncCommand(() => ShowDwezSettingsDisplay());
            DeletePageCommand = Utilities.Commands.NewSyncCommand(p => DeletePage(p, false));
            RenamePageCommand = Utilities.Commands.NewSyncCommand(p => RenamePage(p));
            // The null-conditional makes this a no-op when no block diagram is active.
            DeleteSelectionCommand = Utilities.Commands.NewSyncCommand(() => ActiveBlockDiagram?.Delete());

            NewProjectCommand = Utilities.Commands.NewEventCommand(this, () => OpenNewProjectPopup);
            OpenProjectPropertiesCommand = Utilities.Commands.NewEventCommand(this, () => OpenProjectPropertiesPopup);
            ConnectionSettingsCommand = Utilities.Commands.NewEventCommand(this, () => OpenConnectionSettingsPopup);
            // When ActiveBlockDiagram is null the lambda yields null instead of an event.
            DistributeHorizontallyCommand = Utilities.Commands.NewEventCommand(this, () => ActiveBlockDiagram?.DistributeHorizontallyClicked);
            DistributeVerticallyCommand = Utilities.Commands.NewEventCommand(this, () => ActiveBlockDiagram?.DistributeVerticallyClicked);
            OpenExportPopupCommand = Utilities.Commands.NewEventCommand(this, () => OpenExportPopup);
            OpenUploadPopupCommand = Utilities.Commands.NewEventCommand(this, () => OpenUploadPopup);
            OpenExcelExportPopupCommand = Utilities.Commands.NewEventCommand(this, () => OpenExcelExportPopup);
            OpenSearchPopupCommand = Utilities.Commands.NewEventCommand(this, () => OpenSearchPopupRequested);

            AboutDwezCommand = Utilities.Commands.NewEventCommand(this, () => OpenAboutDwezPopup);
            CheckForUpdatesCommand = Utilities.Commands.NewEventCommand(this, () => CheckForUpdatesRequest);

            // User Commands
            AddNewUserCommand = Utilities.Commands.NewEventCommand(this, () => OpenAddNewUserPopup);
            RemoveUserCommand = Utilities.Commands.NewEventCommand(this, () => OpenRemoveUserPopup);
           
            // Closing passes the unsaved-changes notification type, so TryCloseProject can ask
            // before discarding edits.
            CloseProjectCommand = Utilities.Commands.NewAsyncCommand(async () => await TryCloseProject(NotificationPopupType.ConnectionUnsavedChanges));

            ToggleConsoleCommand = Utilities.Commands.NewAsyncCommand((p => ToggleConsole(p)));
            ToggleHeaderCommand = Utilities.Commands.NewAsyncCommand(p => ToggleHeader(p));
            NavigableResultClickedCommand = Utilities.Commands.NewAsyncCommand(p => NavigableResultClicked(p));
            WriteParameterValueCommand = Utilities.Commands.NewAsyncCommand(value => WriteParameterValue(value));
            EnterMonitoringModeCommand = Utilities.Commands.NewAsyncCommand(() => EnterMonitoringMode());
            // Passed as a method group, unlike its neighbours which wrap their handler in a
            // lambda.
            ExitMonitoringModeCommand = Utilities.Commands.NewAsyncCommand(EnterIdleMode);
            ZoomInCommand = Utilities.Commands.NewAsyncCommand(value => ZoomIn(value));
            ZoomOutCommand = Utilities.Commands.NewAsyncCommand(value => ZoomOut(value));
            OpenHelpCommand = Utilities.Commands.NewAsyncCommand(value => OpenHelp(value));

            SimulationStartCommand = Utilities.Commands.NewAsyncCommand(() => SimulationStart());
            SimulationStopCommand = Utilities.Commands.NewAsyncCommand(() => SimulationStop());
            SimulationStepCommand = Utilities.Commands.NewAsyncCommand(() => SimulationStep());
            SimulationResetCommand = Utilities.Commands.NewAsyncCommand(() => SimulationReset());
            GoToPageCommand = Utilities.Commands.NewAsyncCommand(p => GoToPage(p));
            ChangePageCommand = Utilities.Commands.NewAsyncCommand(o => ChangePage(o));
            ToggleBlockPropertiesCommand = Utilities.Commands.NewAsyncCommand(o => ToggleBlockProperties(o));

            LoadProjectCommand = NewUIBusyCommand(LoadProject, BusyPopupType.LoadProject);
            // The predicate is true when Session is null or not busy: Session null gives null !=
            // true, which is true; IsBusy true gives false and disables connecting.
            ConnectToDriveCommand = NewUIBusyCommand(ConnectToDrive, BusyPopupType.Connect, _ => Session?.IsBusy != true);
            ReverifyConnectionToDriveCommand = NewUIBusyCommand(ReverifyConnectionToDrive, BusyPopupType.Connect);
            DisconnectFromDriveCommand = NewUIBusyCommand(DisconnectFromDrive, BusyPopupType.Disconnect);
            CompileCommand = NewUIBusyCommand(Compile, BusyPopupType.Compile);
            DownloadCommand = NewUIBusyCommand(DownloadProgram, BusyPopupType.Download);
            DownloadProgramOnlyOverwriteCommand = NewUIBusyCommand(DownloadProgramOnlyOverwrite, BusyPopupType.Download);
            DownloadProgramOverwriteCommand = NewUIBusyCommand(DownloadProgramOverwrite, BusyPopupType.Download);
            DownloadAndMonitorCommand = NewUIBusyCommand(DownloadAndMonitor, BusyPopupType.Download);
            DownloadRelatedParametersOverwriteCommand = NewUIBusyCommand(DownloadRelatedParametersOverwrite, BusyPopupType.Download);
            DownloadRelatedParametersUploadCommand = NewUIBusyCommand(DownloadRelatedParametersUpload, BusyPopupType.Download);
            UploadParametersCommand = NewUIBusyCommand(UploadParameters, BusyPopupType.Connect);
            EraseDriveProgramCommand = NewUIBusyCommand(EraseDriveProgram, BusyPopupType.EraseDriveProgram);
            EraseAndResetDriveProgramCommand = NewUIBusyCommand(EraseAndResetDriveProgram, BusyPopupType.EraseAndResetDriveProgram);
            ForceEnterMonitoringModeCommand = NewUIBusyCommand(ForceEnterMonitoringMode, BusyPopupType.Connect);
        }

        /// <summary>
        /// Commands are created before the collections, and the Pages handler is attached right
        /// after Pages is built so no change to it is missed.
        /// </summary>
        public ProgrammingViewModel()
        {
            DefaultDirectory = Properties.Settings.Default.ProjectDirectory;

            InitRelayCommands();

            Pages = new PageCollection();
            Pages.CollectionChanged += Pages_CollectionChanged;
            TemplateBlocks = new SynchronizedObservableCollection<TemplateBlock>();
            BlockTabs = new SynchronizedObservableCollection<IBlockTab>();
            BlockSubTabs = new SynchronizedObservableCollection<Base.Data.IBlockSubTab>();

            try
            {
                // Needs TemplateBlocks to exist already; a failure is logged and rethrown, so the
                // view model is never left without a view.
                TemplateBlocksView = CollectionViewSource.GetDefaultView(TemplateBlocks);
            }
            catch (Exception exception)
            {
                DmcLib.Logging.EventLog.LogError("Failed to refresh template block view. Exception: {0}", exception);
                throw;
            }
            // Starts empty; import later refills it through InitializeAnalogOutputLinkages.
            analogOutputLinkages = new Dictionary<string, TemplateBlock>();
        }

        #region Popup Methods

        /// <summary>
        /// Waits for the user's answer, unlike Notify, which shows the popup and returns at once.
        /// </summary>
        async System.Threading.Tasks.Task<MessageBoxResult> Prompt(NotificationPopupType type)
        {
            return await MainWindowViewModel.WaitForNotificationPopup(type);
        }

        void Notify(NotificationPopupType type)
        {
            MainWindowViewModel.ShowNotificationPopup(type);
        }
        #endregion

        void ClearSearchText()
        {
            SearchText = "";
        }
        void TogglePan()
        {
            IsPanEnabled = !IsPanEnabled;
        }
        void ToggleInsertText()
        {
            IsInsertTextEnabled = !IsInsertTextEnabled;
        }

        /// <summary>
        /// Pushes the text box's current text into its bound source; a non-UIElement argument or a
        /// missing binding leaves everything unchanged.
        /// </summary>
        void UpdateSimulatedValueInput(object textBox)
        {

            var updateItem = (textBox as UIElement);
            if (updateItem is null)
            {
                return;
            }
            var be = BindingOperations.GetBindingExpression(updateItem, TextBox.TextProperty);
            be?.UpdateSource();
        }

        /// <summary>
        /// Commits a related-parameter edit, writes it to the engine, refreshes the owning block
        /// and settles which parameter stays selected.
        /// </summary>
        void UpdateRelatedParameterInput(object textBox)
        {
            var updateItem = textBox as UIElement;

            if (updateItem is null)
            {
                return;
            }

            #region Activate Related Parameters
            var be = BindingOperations.GetBindingExpression(updateItem, TextBox.TextProperty);
            be?.UpdateSource();

            //Need to see if the binding didn't fail (Parameter Validation Failed)
            if (be is not null)
            {
                // SetParameterValue reads the same binding again and returns false on a validation
                // error, so a rejected entry never reaches the engine.
                var parameterIsUpdated = SetParameterValue(textBox);

                if (parameterIsUpdated)
                {
                    MainWindowViewModel.HasUnsavedChanges = true;
                    Session.ProjectInfo.LastChangeTime = DateTime.Now;
                }

                // Falls back to the previously selected block when the edit happened after the
                // selection moved away.
                var block = ActivePage.SelectedBlock ?? ActivePage.PreviouslySelectedBlock;
                var param = ActivePage.SelectedParameter;
                // If block is null, then this was not from clicking a parameter.
                if (block is not null)
                {
                    UpdateBlockModelParameters(block);
                }

                // Edge case:  User clicks Related Parameter with default value. Doesn't change it. Clicks other.
                // Related Parameter shouldn't display
                if (ActivePage.SelectedParameter == param)
                {
                    ActivePage.SelectedParameter = null;
                }
                else
                {
                    // Reached when the refresh changed the selection; the parameter captured
                    // before the refresh is put back.
                    ActivePage.SelectedParameter = param;
                }
            }
            #endregion
        }

        /// <summary>
        /// Entry point for edits that pass a parameter object or text box; the project is marked
        /// changed only when the value actually changed.
        /// </summary>
        void UpdateParameterInput(object parameter)
        {
            var IsUpdated = SetParameterValue(parameter); 

            if (IsUpdated)
            {
                MainWindowViewModel.HasUnsavedChanges = true;
                Session.ProjectInfo.LastChangeTime = DateTime.Now;
            }
        }


        /// <summary>
        /// Returns true only if the engine accepted the value and it differs from what the engine
        /// held before the call.
        /// </summary>
        bool SetParameterValue(object obj)
        {
            var parameter = obj;
            if (obj is UIElement)
            {
                var be = BindingOperations.GetBindingExpression(obj as UIElement, TextBox.TextProperty);
                // Without a binding, or with a validation error, it returns false before touching
                // the engine.
                if (be is null || be.HasValidationError)
                {
                    return false;
                }
                parameter = be.DataItem;
            }

            var output = false;

            // Regular Parameter Calls
            if (parameter is RegularParameter regParam)
            {
                var currentValue = ParameterEngine.GetParameterInfo(regParam.Name).CurrentValue;
                // The && chain stops early, so the engine is called only for valid input; with an
                // old value of 5 and a new value of 5 the engine still accepts it but the result
                // is false.
                output = regParam.IsInputValid && regParam.IsValid() && ParameterEngine.SetParameterValue(regParam.Name, regParam.CurrentValue) && (currentValue != regParam.CurrentValue);

                // Keep all regular parameters within the same block up to date
                foreach (var block in TemplateBlocks)
                {
                    // In every block, the first regular parameter with the same name takes the new
                    // value; this loop runs whether or not the engine accepted it.
                    if (block.Parameters.OfType<RegularParameter>().FirstOrDefault(r => r.Name == regParam.Name) is RegularParameter innerParam)
                    {
                        innerParam.CurrentValue = regParam.CurrentValue;
                    }
                }
            }
            // Bit Parameter Calls
            else if (parameter is BitParameter bitParam)
            {
                // A bit parameter has no register of its own: its selection is written into some
                // bits of its base parameter.
                var baseParamValue = ParameterEngine.GetParameterInfo(bitParam.BaseParameterName).CurrentValue;
                var newBitParamValue = GetUpdatedBitParameterValue(bitParam, baseParamValue);
                output = ParameterEngine.SetParameterValue(bitParam.BaseParameterName, newBitParamValue);
                
                // Keep all base parameters within the same block up to date
                if (!output)
                {
                    // On rejection the selection reverts to the one matching the base's masked
                    // bits; with mask 0b1100 and base 0b0110 it looks for selection value 0b0100,
                    // and gets null if none exists.
                    var oldSelection = bitParam.Selections.FirstOrDefault(s => s.BitSelectionValue == (bitParam.BitMaskValue & baseParamValue));
                    bitParam.SelectedValue = oldSelection;
                    Notify(NotificationPopupType.RegisterOutOfRange);
                }
                else
                {
                    // Copies the new base value into same-named regular parameters and the new
                    // selection into bit parameters with the same Id.
                    foreach (var block in TemplateBlocks)
                    {
                        if (block.Parameters.OfType<RegularParameter>().FirstOrDefault(r => r.Name == bitParam.BaseParameterName) is RegularParameter innerParam)
                        {
                            innerParam.CurrentValue = newBitParamValue;
                        }

                        if (block.Parameters.OfType<BitParameter>().FirstOrDefault(r => r.Id == bitParam.Id) is BitParameter innerBitParam)
                        {
                            // The selection is looked up by Id in that block's own Selections list
                            // instead of assigning bitParam's selection object.
                            innerBitParam.SelectedValue = innerBitParam.Selections.FirstOrDefault(s => s.Id == bitParam.SelectedValue.Id);
                        }
                    }
                }
                // A write that leaves the base value unchanged counts as no update, as for regular
                // parameters.
                output = output && !(baseParamValue == newBitParamValue);
            }

            return output;
        }
        /// <summary>
        /// Returns the base value with only the bits marked '1' in the mask replaced by the
        /// selection's bits; the others keep their current state.
        /// </summary>
        int GetUpdatedBitParameterValue(BitParameter bitParameter, int baseParameterValue)
        {
            var updatedParameterValue = baseParameterValue;
            var updatedSelection = bitParameter.SelectedValue;

            // Sanity check
            if (bitParameter.BitMask.Length == updatedSelection.BitSelectionString.Length)
            {
                for (int i = 0; i < bitParameter.BitMask.Length; i++)
                {
                    // BitSelection string goes from right to left
                    int reverseIndex = bitParameter.BitMask.Length - 1 - i;

                    // The strings put the highest bit first, so the character at reverseIndex maps
                    // to bit i. Example: mask "0110", selection "0100", base 11 (1011): bit 1 is
                    // cleared giving 9, bit 2 is set giving 13 (1101), bits 0 and 3 are skipped.
                    if (bitParameter.BitMask[reverseIndex] == '1')
                    {
                        if (updatedSelection.BitSelectionString[reverseIndex] == '1')
                        {
                            updatedParameterValue = updatedParameterValue | (1 << i);
                        }
                        else
                        {
                            updatedParameterValue = updatedParameterValue & ~(1 << i);
                        }
                    }
                }
            }

            return updatedParameterValue;
        }

        /// <summary>
        /// isExportCommand selects saving the given page to a file or loading one as a new
        /// subroutine page; both pass the pro-user flag of the project's user, or of the primary
        /// user when no project properties exist.
        /// </summary>
        public void SaveOrLoadSubroutine(string subroutineFileName, string directory, SubroutinePage subroutinePage, KeyValuePair<int, string> serializedDiagram, bool isExportCommand)
        {
            var userId = Session.ProjectInfo?.Properties?.UserID ?? Session.UserInfo.PrimaryUser;

            if (isExportCommand)
            {
                try
                {
                    // The import/export popup closes only when the save reports success.
                    if (FileManager.SaveSubroutine(subroutineFileName, directory, Session?.ProjectInfo, subroutinePage, serializedDiagram, StaticMethods.IsProUser(userId)))
                    {
                        ((MainWindowViewModel.ActivePopup as ImportExportSubroutineViewModel))?.CloseCommand.Execute(null);
                    }
                }
                catch (UnauthorizedAccessException)
                {
                    // Access errors get their own popup; any other exception is logged and shown
                    // as a general error.
                    MainWindowViewModel?.ShowNotificationPopup(NotificationPopupType.UnauthorizedFileAccess);
                }
                catch (Exception e)
                {
                    DmcLib.Logging.EventLog.LogError("Failed to save subroutine. " + e.Message);
                    MainWindowViewModel?.ShowNotificationPopup(NotificationPopupType.GeneralError_NoLog);
                }
            }
            else
            {
                try
                {
                    var resultVal = FileManager.LoadSubroutine(subroutineFileName, directory, Session?.ProjectInfo, StaticMethods.IsProUser(userId));

                    if (resultVal.Success)
                    {
                        var subPage = resultVal.ResultValue;
                        // A null result from AddSubroutine ends the import with no further action,
                        // and the popup stays open.
                        var newPage = AddSubroutine(-1, subPage.Name);

                        var isNewPageAdded = newPage is not null;

                        if (isNewPageAdded)
                        {
                            // The imported page is read from ActivePage, not from newPage.
                            var importedPage = ActivePage as SubroutinePage;

                            string diagram = subPage.SerializedDiagram;
                            // Update subroutine output block to be on the imported page
                            diagram = FileManager.UpdateSubroutineDiagram(diagram, importedPage);

                            // Known ids are the database's blocks plus the new page's output
                            // block; any diagram id outside this list counts as missing.
                            var currentBlocks = DatabaseEngine.GetBlocks().Select(db => db.Id).ToList();
                            // Add the subroutine output to the current blocks.
                            currentBlocks.Add(importedPage.OutputBlock.BlockId);

                            var missingBlocks = FileManager.GetBlockIds(diagram).Where(s => !currentBlocks.Any(d => d == s)).ToList();

                            // Remove all templates that don't exist from diagram
                            diagram = FileManager.RemoveMissingBlocks(diagram, missingBlocks);
                            // One console line per removed block, and the console opens with a
                            // warning popup only if at least one was removed.
                            missingBlocks.ForEach(m => OutputConsole.Print(string.Format(CultureManager.GetLocalizedString("ConsoleMessageBody_FailedToImportBlock"), m)));

                            if (missingBlocks.Any())
                            {
                                ConsoleExpanded = true;
                                Notify(NotificationPopupType.ImportingUnsupportedBlocks);
                            }

                            // The output block joins TemplateBlocks so it is found like any other
                            // block.
                            TemplateBlocks.Add(importedPage.OutputBlock);

                            importedPage.GraphSource = new DriveWorksEZ.Models.BlocksGraphSource(this);
                            importedPage.OutputType = subPage.OutputType;
                            // The cleaned diagram, with missing blocks stripped, is what the page
                            // keeps.
                            importedPage.SerializedDiagram = diagram;

                            // Imported blocks change the connection count, linkages and bit
                            // parameters, so these are refreshed after the page is set up.
                            UpdateConnectionCount();
                            FirePropertyChanged(nameof(MaxAllowedConnections));

                            InitializeAnalogOutputLinkages();
                            UpdateBitParameters();

                            ((MainWindowViewModel.ActivePopup as ImportExportSubroutineViewModel))?.CloseCommand.Execute(null);
                        }

                    }
                    else
                    {
                        // A failed load shows the notification type carried in the result.
                        Notify(resultVal.MessageType);
                    }
                }
                catch (Exception e)
                {
                    // Any exception during import is treated as a corrupt file: it is logged and a
                    // general error is shown.
                    DmcLib.Logging.EventLog.LogError("Failed to open subroutine. Corrupt File.", e);
                    Notify(NotificationPopupType.GeneralError);
                }
            }
        }  

        /// <summary>
        /// Returns null when there is no session project or the user declines the public-project
        /// warning; otherwise it refreshes the special parameters and returns the session's own
        /// ProjectInfo.
        /// </summary>
        public ProjectInfo GetProjectInfo()
        {
            var projInfo = Session?.ProjectInfo;
            if (projInfo is null)
            {
                return null;
            }

            projInfo.SpecialParameters = DriveStateEngine.GetProjectSpecialParameters();

            var projProps = projInfo.Properties;
            if (projProps is not null)
            {
                var isPublic = projProps.IsPublicProject;
                if (isPublic == true)
                {
                    // The warning is skipped for new projects and once already shown; either way
                    // the flag below is then set, so later saves never ask.
                    if (!projProps.PublicMessageAlreadyDisplayed && !IsNewProject)
                    {
                        if (MessageBox.Show(CultureManager.GetLocalizedString("Notify_Body_PublicProjectConfirm"), CultureManager.GetLocalizedString("Notify_Header_PublicProjectConfirm"), MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
                        {
                            return null;
                        }
                    }
                    projProps.PublicMessageAlreadyDisplayed = true;
                }

            }

            return projInfo;
        }   

        public void SaveProject()
        {
            // Diagrams must save in the UI Thread
            var monitor = MonitorActive;

            // Pause Monitoring before serializing the diagram
            MonitorActive = false;

            // Dispatcher.Invoke runs the serialization on the UI thread and blocks until it is
            // done, so this works whether SaveProject is called from the UI thread or a worker.
            Dictionary<int, string> serializedDiagrams = Application.Current.Dispatcher.Invoke(() =>
            {
                return ProgrammingScreen.GetSerializedDiagrams(DiagramSerializeLocation.NonSubroutine);
            });

            try
            {
                var projInfo = GetProjectInfo();
                if (projInfo is null)
                {
                    // Every early return restores the monitoring state captured before the pause.
                    MonitorActive = monitor;
                    return;
                }

                // A null directory falls back to DefaultDirectory; a project named Pump saves as
                // Pump.Q2DProj there.
                string projectPath = Path.Combine((projInfo.Directory ?? DefaultDirectory), projInfo.Name + ".Q2DProj");

                if (Directory.Exists(projectPath))
                {
                    // A directory already at that path blocks the save.
                    Notify(NotificationPopupType.ProjectSaveFailed_DirectoryExists);
                    MonitorActive = monitor;
                    return;
                }

                // Backup Eeprom before creating/saving project
                var eembPdm = ParameterEngine.BackupEeprom();
                // A failed backup is only reported; the save goes on with a null backup.
                if (eembPdm is null)
                {
                    EventLog.LogError("Failed to backup EEPROM");
                    OutputConsole.Print(CultureManager.GetLocalizedString("ProjectSave_Failed_EEPROM"));
                }

                var downloadParameters = DriveStateEngine.GetLoadedDownloadParameters();

                // A successful compile exports the full parameters and an erroneous one saves only
                // a timestamp; otherwise parameters are exported only if some were loaded before.
                var newDownloadParameters = CompilationStatus switch
                {
                    CompilationStatus.CompiledSuccessfully => DriveStateEngine.ExportDownloadParameters(),
                    CompilationStatus.CompiledWithErrors => new DriveWorksEZ.Base.Serialize.DownloadParameters() { Timestamp = DriveStateEngine.GetLastCompileTimeString() },
                    _ => downloadParameters is null ? new DriveWorksEZ.Base.Serialize.DownloadParameters() { Timestamp = DriveStateEngine.GetLastCompileTimeString() } : DriveStateEngine.ExportDownloadParameters(),
                };

                var isSaved = FileManager.Save(projectPath, projInfo, Pages, serializedDiagrams, eembPdm, newDownloadParameters);
                if (isSaved)
                {
                    // The session remembers the folder actually used, so later saves go to the
                    // same place.
                    Session.ProjectInfo.Directory = Path.GetDirectoryName(projectPath);
                    OutputConsole.Print(CultureManager.GetLocalizedString("ProjectSave_Successful"));
                }
                else
                {
                    EventLog.LogError("Failed to save project to file");
                    OutputConsole.Print(CultureManager.GetLocalizedString("ProjectSave_Failed"));
                }
            }
            catch (Exception exception)
            {
                EventLog.LogError("Failed to save project to file. Exception: {0}", exception);
                OutputConsole.Print($"{CultureManager.GetLocalizedString("ProjectSave_Failed_Exception")} {exception}");
            }

            // The unsaved flag is recomputed after success, failure or exception alike, rather
            // than simply cleared.
            MainWindowViewModel.HasUnsavedChanges = IsProjectModified(false) is not ProjectModifiedFlags.NoChange;
            
            // Resume Monitoring if it was already enabled
            if (monitor)
            {
                // Monitoring resumes only if it was on before; otherwise it stays off.
                MonitorActive = monitor;
            }
        }
    }
}
