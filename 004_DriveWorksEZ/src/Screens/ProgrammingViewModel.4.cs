/*
 * Opens saved projects into the programming screen and wires the screen to the engines it depends
 * on. A file dialog or a command-line argument sets ProjectToOpen and runs LoadProjectCommand;
 * LoadProject closes the current project, then hands the path to either the regular or the legacy
 * loader. Both loaders call ValidateUserAndDriveModel, which checks the license rules and the
 * drive model before any pages, template blocks or parameter values are built. Initialize
 * subscribes handlers to engine, session and view-model events, and Deinitialize detaches its
 * named handlers. The remaining methods switch between the programming and settings views, open
 * help, react to block selection and deletion, and sync parameters.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using DmcLib.Logging;
using DmcLib.Threading;
using DriveWorksEZ.Base;
using DriveWorksEZ.Base.Data;
using DriveWorksEZ.Core;
using DriveWorksEZ.CustomControls;
using DriveWorksEZ.Data;
using DriveWorksEZ.Models;
using DriveWorksEZ.Popups;
using DriveWorksEZ.Properties;
using DriveWorksEZ.UIHelperClasses;
using DriveWorksEZ.Utilities;
using DriveWorksEZ.Utilities.LegacyFileFormat;
using Microsoft.Win32;
using Enums = DriveWorksEZ.Enums;
using Page = DriveWorksEZ.Models.Page;
using EventLog = DmcLib.Logging.EventLog;
using Telerik.Windows.Diagrams.Core;

namespace DriveWorksEZ.Screens
{
    #region Programming

    /// <summary>
    /// The main view model for the Programming UI
    /// </summary>
    public partial class ProgrammingViewModel : ScreenViewModel
    {
        #region Methods

        public void PromptUserToSelectProject()
        {
            // The drive model and platform lists are refreshed before the dialog opens.
            // ValidateUserAndDriveModel checks the project's drive model and platform against
            // Session.DatabaseNames and Session.PlatformCollection, so stale lists would reject
            // models that were installed since the last refresh.
            Session.DatabaseNames = DatabaseEngine.GetAvailableDatabases(Directories.GetAppDriveModelsDirectoryPath()).ToList();
            Session.PlatformCollection =
                DatabaseEngine.GetAvailablePlatforms(Session.DatabaseNames,
                    Directories.GetAppDriveModelsDirectoryPath());

            // Select last used directory
            string initialDirectory = Settings.Default.LastUsedDirectory;
            // Falls back to the project directory when no last directory was stored or that
            // directory has since been removed.
            if (string.IsNullOrEmpty(initialDirectory) || !Directory.Exists(initialDirectory))
            {
                initialDirectory = Settings.Default.ProjectDirectory;
            }

            OpenFileDialog openDialog = new OpenFileDialog()
            {
                Filter = "Peltebex projects (*.Q2DProj)|*.Q2DProj;",
                CheckPathExists =  true,
                CheckFileExists = true,
                Multiselect = false,
                InitialDirectory = initialDirectory
            };

            // The dialog is owned by the currently active window; if no window is active, the
            // owner is null.
            Window owningWindow = Application.Current.Windows.OfType<Window>().SingleOrDefault(x => x.IsActive);
            // ShowDialog returns a nullable bool, and only true means a file was picked; both
            // false and null take the cancel branch.
            bool? result = openDialog.ShowDialog(owningWindow);
            if (result == true)
            {
                // Remembers the folder of the chosen file so the next dialog starts there.
                Settings.Default.LastUsedDirectory = Path.GetDirectoryName(openDialog.FileName);
                ProjectToOpen = openDialog.FileName;
                // ProjectToOpen must be set first, because LoadProject reads the path from it and
                // clears it when it finishes.
                LoadProjectCommand.Execute(null);
            }
            else
            {
                // Clicked cancel
                ProjectToOpen = "";
            }
        }

        public void LoadProject()
        {
            // This is a reentrancy guard. A second call made while a load is still running returns
            // at once, and the finally block resets the flag.
            if (_IsLoadingProject) return; //Prevents LoadProject from being called more than once
            try
            {
                _IsLoadingProject = true;

                Session.ShowBusy = true;
                // Waits until the current project is closed (or the user answers the overwrite
                // prompt) before ProjectInfo is replaced; Cancel leaves it open and loads nothing.
                if (!TryCloseProject(NotificationPopupType.ConnectionUnsavedChanges).Result) return;
                // A fresh ProjectInfo is put in place before loading. If a loader throws before it
                // assigns its own ProjectInfo, Session does not keep the info of the project that
                // was just closed.
                Session.ProjectInfo = new ProjectInfo();

                // The format check decides which loader runs. Legacy files go through
                // LegacyFileManager and rebuild their pages by hand; other files are deserialized
                // by FileManager.
                if (LegacyFileManager.IsLegacyFile(ProjectToOpen))
                {
                    LoadLegacyProject(ProjectToOpen);
                }
                else
                {
                    LoadRegularProject(ProjectToOpen);
                }
            }
            catch (Exception ex)
            {
                // Any exception from closing, loading or validating ends up here. For example, a
                // duplicate subroutine name in a legacy file is reported to the user as a corrupt
                // file, and the project is then closed.
                EventLog.LogError("Failed to open project. Exception: {0}", ex);
                OnCorruptFileDetected();
            }
            finally
            {
                // Runs on every exit, including the early return after Cancel, so a later call
                // neither reuses the old path nor stays blocked by the guard flag.
                ProjectToOpen = "";
                _IsLoadingProject = false;
            }
        }

        private void LoadRegularProject(string fileName)
        {
            ProjectData data = FileManager.Load(fileName);
            Session.ProjectInfo = data.ProjectInfo;
            Session.ProjectInfo.LegacyProject = false;
            // Projects saved without a compiler mode get mode 0, so later code can treat
            // CompilerMode as set.
            Session.ProjectInfo.Properties.CompilerMode = Session.ProjectInfo.Properties.CompilerMode ?? 0;
            // A pro user who opens a public project becomes its owner: the saved UserID is
            // replaced by the current primary user before validation runs.
            if (StaticMethods.IsProUser(Session.UserInfo.PrimaryUser) && (data.ProjectInfo?.Properties?.IsPublicProject ?? false))
            {
                Session.ProjectInfo.Properties.UserID = Session.UserInfo.PrimaryUser;
            }
            // The project name comes from the file name. For example, C:\Work\Pump.Q2DProj gives
            // the name Pump.
            Session.ProjectInfo.Name = Path.GetFileNameWithoutExtension(fileName);

            // Nothing below runs when validation fails; in that case ValidateUserAndDriveModel has
            // already notified the user and force-closed the project.
            if (ValidateUserAndDriveModel(data))
            {
                var pages = data.Pages.ToList();
            
                // Update available subroutines first
                foreach (var subroutinePage in pages.OfType<SubroutinePage>())
                {
                    // Each saved subroutine page is matched by id to an available subroutine. A
                    // page with no match is still added to Pages below, but it gets no template
                    // blocks and no OutputTypeChanged handler.
                    var availableSubroutine = availableSubroutines.FirstOrDefault(s => s.Id == subroutinePage.SubroutineId);
                    if (availableSubroutine != null)
                    {
                        // Every matched subroutine adds two blocks to TemplateBlocks: one output
                        // block and one template block.
                        var outputSubBlock = subroutinePage.CreateOutputBlock(availableSubroutine, subroutineTab);
                        var templateSubBlock = subroutinePage.CreateTemplateBlock(availableSubroutine, subroutineTab);
                        TemplateBlocks.Add(outputSubBlock);
                        TemplateBlocks.Add(templateSubBlock);

                        subroutinePage.OutputTypeChanged += SubroutinePageOnOutputTypeChanged;
                    }
                    else
                    {
                        EventLog.LogWarn("Failed to load subroutine.");
                    }
                }

                // Do this before all the loading, because some code can refer to a block from another page
                foreach (var page in pages)
                {
                    // Every page gets its own graph source, which points back to this view model,
                    // along with the page-name validator and the selection and connection-count
                    // handlers.
                    page.GraphSource = new BlocksGraphSource(this);
                    page.ValidatePageName = ValidatePageName;
                    page.BlockSelected += Page_BlockSelected;
                    page.NumConnectionsChanged += Page_NumConnectionsChanged;
                }

                // Update the pages collection to show the pages
                Pages.Clear();
                pages.ForEach(p => Pages.Add(p));

                // A project saved with no pages still opens with one default page.
                if (!pages.Any())
                {
                    AddPage();
                }

                // The first page becomes active, and the connection count and
                // MaxAllowedConnections binding are refreshed for the newly loaded pages.
                ActivePage = Pages.FirstOrDefault();
                UpdateConnectionCount();
                FirePropertyChanged("MaxAllowedConnections");

                // EEPROM values are restored only when the file stored them; otherwise the
                // parameter engine keeps its current values.
                if (data.EepromData != null)
                {
                    ParameterEngine.RestoreEeprom(data.EepromData);
                }

                InitializeAnalogOutputLinkages();
                UpdateBitParameters();
                DriveStateEngine.ImportDownloadParameters(data.DownloadParameters);
            }
        }

        private void LoadLegacyProject(string fileName)
        {
            // The empty dictionary is handed to the legacy loader, and its entries are applied
            // below as parameter name/value pairs.
            var parameters = new Dictionary<string, int>();
            ProjectData data = LegacyFileManager.Load(fileName, parameters);
            Session.ProjectInfo = data.ProjectInfo;
            Session.ProjectInfo.LegacyProject = true;
            Session.ProjectInfo.Name = Path.GetFileNameWithoutExtension(fileName);

            // Ensure the drive model in the project file is available and loaded
            if (ValidateUserAndDriveModel(data))
            {
                foreach (var parameter in parameters)
                {
                    // Each value is first set on the parameter engine. Only when that succeeds is
                    // it also copied into every template block that has a RegularParameter with
                    // the same name, so blocks show what the engine accepted.
                    bool success = ParameterEngine.SetParameterValue(parameter.Key, parameter.Value);
                    if (success)
                    {
                        foreach (var templateBlock in TemplateBlocks)
                        {
                            var p =
                                templateBlock.Parameters.OfType<RegularParameter>()
                                    .FirstOrDefault(r => r.Name == parameter.Key);
                            if (p != null)
                            {
                                p.CurrentValue = parameter.Value;
                            }
                        }
                    }
                }
                // Bit parameters are rebuilt once, after all values have been applied.
                UpdateBitParameters();

                Pages.Clear();

                // Create the subroutines first so we can find the ids
                var pages = data.Pages.ToList();
                // Maps each subroutine name to its block id. LoadPage receives this map so calls
                // inside regular pages can be resolved, which is why subroutines are created
                // before regular pages.
                var subroutineToIdMap = new Dictionary<string, int>();
                foreach (var p in pages.OfType<SubroutinePage>())
                {
                    // A null result means no further subroutine could be created; that entry is
                    // reported on the output console and skipped. On success, the code reads the
                    // new subroutine back from ActivePage.
                    var page = AddSubroutine(-1);
                    if (page != null)
                    {
                        var subroutinePage = ActivePage as SubroutinePage;
                        subroutinePage.OutputType = p.OutputType;
                        LegacyFileManager.LoadSubroutine(data, p.Name, subroutinePage, TemplateBlocks);
                        // Dictionary.Add throws on a repeated name; the exception reaches
                        // LoadProject's catch, which reports a corrupt file.
                        subroutineToIdMap.Add(subroutinePage.Name, subroutinePage.SubroutineBlock.BlockId);
                    }
                    else
                    {
                        // The legacy file has more subroutines than can be loaded
                        OutputConsole.Print(p.Name + " - " + CultureManager.GetLocalizedString("ProjectLoad_NumberOfSubroutinesExceeded"));   
                    }
                }

                foreach (var p in pages.OfType<Page>())
                {
                    // AddPage is followed by a read of ActivePage, and LoadPage fills that page
                    // from the saved page of the same name.
                    AddPage();
                    var page = ActivePage as Page;
                    LegacyFileManager.LoadPage(data, p.Name, page, TemplateBlocks, subroutineToIdMap);
                }
                // After the rebuild, the first page is shown, whether it is a subroutine or a
                // regular page.
                ActivePage = Pages.FirstOrDefault();
            }
        }

        /// <summary>
        /// Checks that the user is authorized to open the project and the drive model is existing
        /// </summary>
        /// <param name="projectData"></param>
        /// <returns></returns>
        private bool ValidateUserAndDriveModel(ProjectData projectData)
        {
            bool userValidated = false;
            string projectUserId = projectData.ProjectInfo.Properties.UserID; // ID of the user that WAS last designated as primary on the saved project
            bool isProjectPublic = projectData.ProjectInfo.Properties.IsPublicProject ?? false;
            // A saved UserID that is not a pro user id marks a project as old, so it opens without
            // any license check.
            bool isOldProject = !StaticMethods.IsProUser(projectData.ProjectInfo?.Properties?.UserID);  //Empty User ID = Project saved on older version of Peltebex
            // User can open public QSolution project with any pro license.
            // User can open any old projects without pro license.
            if (StaticMethods.IsProUser(Session.UserInfo.PrimaryUser) && isProjectPublic || isOldProject)
            {
                // Because && binds before ||, this branch is taken for a pro user opening a public
                // project, or for any old project.
                userValidated = true;
            }
            else if (projectUserId == null || StaticMethods.IsUserRegistered(projectUserId, Session.UserInfo))
            {
                // A project with no stored owner, or whose owner is registered on the current
                // license, is also accepted.
                userValidated = true;
            }
            else // User that opened project is on the same license as the primary OR the secondary user(s) wasn't registered on current License.
            {
                // Pro users see the pro authorization failure, and everyone else sees the password
                // notice.
                Notify(StaticMethods.IsProUser(Session.UserInfo.PrimaryUser)
                    ? NotificationPopupType.ProFileAuthorizationFailed
                    : NotificationPopupType.PasswordUnauthorized);
                userValidated = false;
            }

            if (userValidated)
            {
                // The project's drive model must be one of the databases found in the drive models
                // directory.
                string driveModelToInitialize = projectData.ProjectInfo.DriveModel;
                bool driveModelExists = Session.DatabaseNames.Contains(driveModelToInitialize);
                if (driveModelExists)
                {
                    // The drive model database is initialized for the project's saved platform; if
                    // that fails, the project is closed as if the model were missing.
                    bool initialized = InitializeProjectEnvironment(driveModelToInitialize, projectData.ProjectInfo.SelectedPlatform, false);
                    if (initialized)
                    {
                        var driveModelPlatforms = Session.PlatformCollection.Where(dm => dm.Key == driveModelToInitialize).FirstOrDefault();
                        var platformList = driveModelPlatforms.Value;
                        // The saved platform is accepted when the model lists it, or when the
                        // model lists no platforms at all.
                        if (platformList.Contains(projectData.ProjectInfo.SelectedPlatform) || !platformList.Any())
                        {
                            return true;
                        }
                        else
                        {
                            // Every failed drive model or platform check shows the same
                            // ModelFileMissing notice and force-closes the project.
                            Notify(NotificationPopupType.ModelFileMissing);
                            ForceCloseProject();
                        }
                    }
                    else
                    {
                        Notify(NotificationPopupType.ModelFileMissing);
                        ForceCloseProject();
                    }
                }
                else
                {
                    Notify(NotificationPopupType.ModelFileMissing);
                    ForceCloseProject();
                }
            }
            else
            {
                // Authorization failures were already notified above, so only a log entry is added
                // here.
                ForceCloseProject();
                EventLog.LogError("Failed to open project.");
            }
            // Every path other than a fully validated one ends here with false.
            return false;
        }

        public override void Initialize()
        {
            base.Initialize();

            // User names are copied from the session when the screen starts.
            PrimaryUserName = Session.UserInfo.PrimaryUser;

            SecondaryUserNames = new SynchronizedObservableCollection<string>();
            // Secondary user names are held in a synchronized observable collection that the
            // screen can bind to.
            SecondaryUserNames.AddRange(Session.UserInfo.SecondaryUsers);
            #region Event Handlers

            // General Event Handlers
            AddRemoveUserViewModel.UserListChanged += UpdateMaxAllowedConnections;
            AddRemoveUserViewModel.UpdateSecondaryUserList += UpdateSecondaryUserList;
            ProjectPropertiesViewModel.ProjectLocked += ProjectProperties_ProjectLocked;

            ProjectPropertiesViewModel.ProjectPropertiesSaved += ProgrammingViewModel_ProjectPropertiesSaved ;

            // Drive State Engine Property Changed
            DriveStateEngine.CpuLoadUpdated += UpdateCpuLoad;
            DriveStateEngine.IsConnectedChanged += UpdateIsConnected;
            DriveStateEngine.DownloadProgressChanged += UpdateDownloadProgress;
            DriveStateEngine.DownloadDescriptionChanged += UpdateDownloadDescription;

            // Event handlers for events fired by the DriveStateEngine
            DriveStateEngine.ConnectionLostEvent += On_DriveStateEngine_ConnectionLost;
            DriveStateEngine.ConnectionOpenFailedEvent += On_DriveStateEngine_ConnectionOpenFailed;
            DriveStateEngine.DifferentProgramDetectedEvent += On_DriveStateEngine_DifferentProgramDetected;
            DriveStateEngine.DifferentProgramDetectedForMonitoringEvent += On_DriveStateEngine_DifferentProgramDetectedForMonitoring;
            DriveStateEngine.DifferentRelatedParametersDetectedEvent += On_DriveStateEngine_DifferentRelatedParametersDetected;
            DriveStateEngine.DwezIsDisabledEvent += On_DriveStateEngine_DwezIsDisabled;

            ////Communication Engine
            CommunicationEngine.CmServerDeviceListNoUnavailableEvent += On_CommunicationEngine_CmServerDeviceListNoUnavailable;

            // Compilation Engine Property Changed
            CompilationEngine.UploadProgressChanged += UpdateUploadProgress;
            CompilationEngine.UploadDescriptionChanged += UpdateProgressDescription;

            // Localization
            Session.LanguageChanged += Session_LanguageChanged;
            _UpdateEngine.DownloadProgressUpdated += UpdateAutoUpdateProgress;

            #endregion

            // Property changed 
            CommunicationSetupViewModel.PropertyChanged += (o, e) =>
            {
                // Only the ConnectionMethod change is re-raised, so bindings to this view model's
                // ConnectionMethod refresh when the communication setup changes.
                if (e.PropertyName == "ConnectionMethod")
                {
                    FirePropertyChanged("ConnectionMethod");
                }
            };

            MainWindowViewModel.RecievedFileToOpen += OnExternalFileRecieved;

            // The language handler is called directly once, so the version text and the connection
            // label are filled in before any language change happens.
            Session_LanguageChanged(this, null);

            #region Opening of *.Q2DProj via Application arguments or File Explorer

            try
            {
                // Open Project via arguments
                var projFilePath = Environment.GetCommandLineArgs().FirstOrDefault(c => File.Exists(c) && string.Equals(Path.GetExtension(c), ".Q2DProj", StringComparison.OrdinalIgnoreCase));
                if (projFilePath != null)
                {
                    // The same list refresh as in PromptUserToSelectProject is needed here,
                    // because this path skips the dialog.
                    Session.DatabaseNames = DatabaseEngine.GetAvailableDatabases(Directories.GetAppDriveModelsDirectoryPath()).ToList();
                    Session.PlatformCollection =
                        DatabaseEngine.GetAvailablePlatforms(Session.DatabaseNames,
                            Directories.GetAppDriveModelsDirectoryPath());
                    ProjectToOpen = projFilePath;
                    LoadProjectCommand.Execute(null);
                }
            }
            catch (Exception ex)
            {
                // A failure here is only logged, and the screen starts with no project open.
                EventLog.LogError("Exception occurred while opening program using a project file - {0}", ex);
            }
            #endregion

        }

        public override void Deinitialize()
        {
            // The handlers below mirror the subscriptions made in Initialize.
            base.Deinitialize();
            
            // General Event Handlers
            AddRemoveUserViewModel.UserListChanged -= UpdateMaxAllowedConnections;
            AddRemoveUserViewModel.UpdateSecondaryUserList -= UpdateSecondaryUserList;
            ProjectPropertiesViewModel.ProjectLocked -= ProjectProperties_ProjectLocked;

            ProjectPropertiesViewModel.ProjectPropertiesSaved -= ProgrammingViewModel_ProjectPropertiesSaved;

            // Drive State Engine Property Changed
            DriveStateEngine.CpuLoadUpdated -= UpdateCpuLoad;
            DriveStateEngine.IsConnectedChanged -= UpdateIsConnected;
            DriveStateEngine.DownloadProgressChanged -= UpdateDownloadProgress;
            DriveStateEngine.DownloadDescriptionChanged -= UpdateDownloadDescription;

            // Event handlers for events fired by the DriveStateEngine
            DriveStateEngine.ConnectionLostEvent -= On_DriveStateEngine_ConnectionLost;
            DriveStateEngine.ConnectionOpenFailedEvent -= On_DriveStateEngine_ConnectionOpenFailed;
            DriveStateEngine.DifferentProgramDetectedEvent -= On_DriveStateEngine_DifferentProgramDetected;
            DriveStateEngine.DifferentProgramDetectedForMonitoringEvent -= On_DriveStateEngine_DifferentProgramDetectedForMonitoring;
            DriveStateEngine.DifferentRelatedParametersDetectedEvent -= On_DriveStateEngine_DifferentRelatedParametersDetected;
            DriveStateEngine.DwezIsDisabledEvent -= On_DriveStateEngine_DwezIsDisabled;

            ////Communication Engine
            CommunicationEngine.CmServerDeviceListNoUnavailableEvent -= On_CommunicationEngine_CmServerDeviceListNoUnavailable;

            // Compilation Engine Property Changed
            CompilationEngine.UploadProgressChanged -= UpdateUploadProgress;
            CompilationEngine.UploadDescriptionChanged -= UpdateProgressDescription;

            // Localization
            Session.LanguageChanged -= Session_LanguageChanged;
            _UpdateEngine.DownloadProgressUpdated -= UpdateAutoUpdateProgress;

            // Detaching the external-file handler stops files received by the main window from
            // starting loads on this screen.
            MainWindowViewModel.RecievedFileToOpen -= OnExternalFileRecieved;
        }

        /// <summary>
        /// Event Handler for the Session Language Changed event
        /// </summary>
        private void Session_LanguageChanged(object sender, EventArgs e)
        {
            UpdateSystemVersionText();
            // Raising the IsConnected change makes the connection label re-read its localized
            // text.
            FirePropertyChanged("IsConnected"); //Refresh the label
        }

        private void UpdateSystemVersionText()
        {
            // The version is read from the file version of the running assembly.
            FileVersionInfo fileVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);

            // The version is appended directly to the localized prefix, so any separator has to be
            // part of the localized string.
            SystemVersion = CultureManager.GetLocalizedString("SystemVersion") + fileVersion.FileVersion;
        }

        #region Commands

        /// <summary>
        /// Invoked by the ToggleDisplay Command
        /// </summary>
        public void ToggleDisplay()
        {
            // Only the exact string "Collapsed" opens the settings view; any other value, such as
            // "Visible", switches back to programming.
            if (DwezSettingsVisibility == "Collapsed")
            {
                ShowDwezSettingsDisplay();
            }
            else
            {
                ShowProgrammingDisplay();
            }
        }

        public void ToggleHelp()
        {
        string HelpFileName = GetHelpFilePath();
        // Help opens only when a help file name was found and that file exists in the
        // application's help directory; otherwise the user is notified.
        if(!string.IsNullOrEmpty(HelpFileName) && File.Exists(Path.Combine(Directories.GetAppHelpDirectoryPath(),HelpFileName)))
            {
                //https://msdn.microsoft.com/en-us/library/system.windows.forms.help.showhelpindex
                HelpProvider.ShowHelpTopic(null, GetHelpFilePath());
            }
        else
            {
            Notify(NotificationPopupType.HelpFileNotFound);
            }   
        }

        public string GetHelpFilePath()
        {
            string filepath = null;
            // With a project open, the help file comes from the drive model that is already
            // loaded.
            if (Session != null && Session.IsProjectOpen)
            {
                filepath = DatabaseEngine.GetDriveModelInfo().HelpFile;
            }
            else if (DatabaseEngine?.Initialize(Directories.GetAppDriveModelsDirectoryPath(),
                Settings.Default.DriveModel, Session?.ProjectInfo?.SelectedPlatform) == true)
            {
                filepath = DatabaseEngine.GetDriveModelInfo().HelpFile;
                // The engine is deinitialized again at once, so looking up help does not leave a
                // drive model loaded.
                DatabaseEngine.Deinitialize();
            }
            return filepath;
        }

        /// <summary>
        /// Invoked by OnCorruptFileDetected event. Called when there is persistent deserialization issue.
        /// </summary>
        public void OnCorruptFileDetected()
        {
            Notify(NotificationPopupType.CorruptFile);
            // The corrupt-file notice is shown before the project is closed.
            CloseProject();
        }

        #endregion

        /// <summary>
        /// Returns whether the analog output is being used already 
        /// </summary>
        /// <param name="selectValue">The value of the analog output param select value</param>
        /// <returns>True if the analog output is in use. False if it is not in use</returns>
        public bool IsAnalogOutputInUse(string selectValue)
        {
            // The select value is mapped to an analog output parameter id. The output counts as in
            // use only when a linkage exists and holds a block; a key mapped to null means free.
            var id = DatabaseEngine.GetAnalogOutputParameterId(selectValue);
            return analogOutputLinkages.ContainsKey(id) &&
                   analogOutputLinkages[id] != null;
        }

        /// <summary>
        /// Event handler for LastBlockOfTypeDeleted.
        /// </summary>
        /// <param name="sender">Fired by the diagramEZ.</param>
        /// <param name="e">Provides the blockModel</param>
        public void ProgrammingViewModel_LastBlockOfTypeDeleted(object sender, BlockModel e)
        {
            // Finds every analog output linked to a block with the same display name as the
            // deleted one.
            List<KeyValuePair<string, TemplateBlock>> linkages =
                analogOutputLinkages.Where(l => l.Value?.DisplayName == e.TemplateBlock.DisplayName).ToList();
            var allAnalogOutputs = DatabaseEngine.GetAnalogOutputParameterRelationships();            
            if(e.TemplateBlock.AnalogOutputSelectedValue != null && e.TemplateBlock.AnalogOutputSelectValues != null)
            {
                // The block's current Send To choice is stored under its block id in
                // SendToUndoStack before it is reset.
                SendToUndoStack[e.TemplateBlock.BlockId] = e.TemplateBlock.AnalogOutputSelectedValue;
                // Resets to the entry whose Value equals the localized default Send To text; if no
                // entry matches, the result is null.
                e.TemplateBlock.AnalogOutputSelectedValue = e.TemplateBlock.AnalogOutputSelectValues.FirstOrDefault(
                        v => v.Value == CultureManager.GetLocalizedString("BlockProperties_DefaultSendTo"));
            }
            foreach (var ao in linkages)
            {
                foreach (var relationship in allAnalogOutputs.Where(a => a.AnalogOutputParameterId == ao.Key).ToList())
                {
                    // Every parameter related to a freed analog output is set back to its default
                    // value from the parameter engine.
                    ParameterEngine.SetParameterValue(relationship.ParameterId,
                        ParameterEngine.GetParameterInfo(relationship.ParameterId).DefaultValue);
                }
            }
        }

        /// <summary>
        /// Method called when the user toggles to the Programming view
        /// </summary>
        private void ShowProgrammingDisplay()
        {
            DwezSettingsVisibility = "Collapsed";
            ProgrammingVisibility = "Visible";
        }

        /// <summary>
        /// Method called when the user toggles to the DriveConnect Settings view
        /// </summary>
        private void ShowDwezSettingsDisplay()
        {
            ProgrammingVisibility = "Collapsed";
            DwezSettingsVisibility = "Visible";
            // Setting -1 clears the user list selection whenever the settings view opens.
            SelectedUserIndex = -1;
        }

        private async void Page_BlockSelected(object sender, BlockModel e)
        {
            // Null selections are ignored, and so are selections from pages that are not active,
            // so a background page cannot replace the parameters shown.
            if (e != null)
            {
                // Check the source is the active page
                PageBase pageBase = sender as PageBase;
                if (pageBase != null && ActivePage == pageBase)
                {
                    // Load the parameters each time the selected node changes
                    await Task.Run(() =>
                    {
                        UpdateBlockModelParameters(e);
                    });
                }
            }
        }

        /// <summary>
        /// Method to synchronize related parameters. This is the strictest level of synchronize parameters
        /// are monitored during a download to ensure they are in sync.
        /// </summary>
        /// <param name="parameters">List of parameters to synchronize</param>
        private void SyncRelatedParameters(List<Parameter> parameters)
        {
            // Only RegularParameter items are synced. They run in parallel, so the sync order is
            // not fixed and SyncParameterValue runs on several threads at once.
            Parallel.ForEach(parameters.OfType<RegularParameter>(), parameter =>
            {
                DriveStateEngine.SyncParameterValue(parameter);
            });
        }

        private void Page_NumConnectionsChanged(object sender, int e)
        {
            // Any page's connection count change triggers a recount of the whole project.
            UpdateConnectionCount();
        }

        #endregion
    }
    #endregion
}
