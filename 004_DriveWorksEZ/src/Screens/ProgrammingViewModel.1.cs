using DmcLib.Threading;
using DriveWorksEZ.Base;
using DriveWorksEZ.Core;
using DriveWorksEZ.CustomControls;
using DriveWorksEZ.Enums;
using DriveWorksEZ.Models;
using DriveWorksEZ.Updater;
using DriveWorksEZ.Utilities;
using System;
using System.Collections.Specialized;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls.Diagrams;

namespace DriveWorksEZ.Screens
{
    /// <summary>
    /// The part of the programming view model that owns the pages, follows the edits of the diagrams, and takes the
    /// events of the engines and popups.
    /// </summary>
    public partial class ProgrammingViewModel : ScreenViewModel, IPageOwner, IPartImportsSatisfiedNotification
    {
        /// <summary>
        /// Where the layout of a page rebuilt from the drive starts, and how far apart its columns and rows lie.
        /// </summary>
        private static readonly Point LayoutOrigin = new Point(50, 50);
        private const double LayoutColumnWidth = 250;
        private const double LayoutRowHeight = 120;

        private readonly object progressLock = new object();
        private double _Progress;
        private string _ProgressDescription;
        private bool _IsProjectLocked;

        /// <summary>
        /// The percent done of the download to the drive, or of the upload (the drive's program read back); the
        /// engines report it in parts.
        /// </summary>
        public double Progress
        {
            get => _Progress;
            private set => SetProperty(ref _Progress, value);
        }

        /// <summary>
        /// The stage of the download or upload.
        /// </summary>
        public string ProgressDescription
        {
            get => _ProgressDescription;
            private set => SetProperty(ref _ProgressDescription, value);
        }

        /// <summary>
        /// True while the project properties lock the project: its diagrams take no edits.
        /// </summary>
        public bool IsProjectLocked
        {
            get => _IsProjectLocked;
            private set => SetProperty(ref _IsProjectLocked, value);
        }

        /// <summary>
        /// Hands the engines to the models, and the console's text to the console tab; finds the drive models at hand,
        /// which the New Project popup offers.
        /// </summary>
        public void OnImportsSatisfied()
        {
            ModelEngines.ParameterEngine = ParameterEngine;
            ModelEngines.DatabaseEngine = DatabaseEngine;
            Session.DatabaseNames = DatabaseEngine.GetAvailableDatabases(Directories.GetAppDriveModelsDirectoryPath()).ToList();
            Session.PlatformCollection = DatabaseEngine.GetAvailablePlatforms(Session.DatabaseNames, Directories.GetAppDriveModelsDirectoryPath());
            if (OutputConsole is Utilities.OutputConsole console)
            {
                console.PropertyChanged += (sender, e) => OutputConsoleText = console.Text;
            }
        }

        #region Project

        /// <summary>
        /// How the open project differs from its file: changed since the file was written, or never written
        /// (UnsavedChanges); with includeCompilation, such a project not compiled cleanly since is UncompiledError too.
        /// </summary>
        public ProjectModifiedFlags IsProjectModified(bool includeCompilation)
        {
            var projectInfo = Session?.ProjectInfo;
            if (projectInfo == null)
            {
                return ProjectModifiedFlags.NoChange;
            }

            string projectPath = Path.Combine(projectInfo.Directory ?? DefaultDirectory, projectInfo.Name + ".Q2DProj");
            if (File.Exists(projectPath) && File.GetLastWriteTime(projectPath) >= projectInfo.LastChangeTime)
            {
                return ProjectModifiedFlags.NoChange;
            }

            return includeCompilation && CompilationStatus != CompilationStatus.CompiledSuccessfully
                ? ProjectModifiedFlags.UnsavedChanges | ProjectModifiedFlags.UncompiledError
                : ProjectModifiedFlags.UnsavedChanges;
        }

        /// <summary>
        /// Marks the open project changed now.
        /// </summary>
        private void MarkProjectChanged()
        {
            if (Session?.ProjectInfo != null)
            {
                Session.ProjectInfo.LastChangeTime = DateTime.Now;
                MainWindowViewModel.HasUnsavedChanges = true;
            }
        }

        /// <summary>
        /// Follows an edit of a diagram: a command executed, undone or redone, or (null) a changed comment, which leaves
        /// the compiled program as it was.
        /// </summary>
        public void OnCommandExecuted(CommandRoutedEventArgs e)
        {
            // Comments set while a project or a diagram loads are no edits.
            if (_IsLoadingProject || Pages.Any(p => p.GraphSource?.IsDeserializing == true))
            {
                return;
            }

            MarkProjectChanged();
            if (e != null)
            {
                CompilationStatus = CompilationStatus.Uncompiled;
            }
            UpdateConnectionCount();
        }

        /// <summary>
        /// Keeps the subroutine pages in step with the pages; a page added or removed outside a load changes the
        /// project.
        /// </summary>
        private void Pages_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var subroutinePages = new SynchronizedObservableCollection<SubroutinePage>();
            subroutinePages.AddRange(Pages.OfType<SubroutinePage>());
            SubroutinePages = subroutinePages;

            if (!_IsLoadingProject && (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Remove))
            {
                MarkProjectChanged();
            }
            UpdateConnectionCount();
        }

        /// <summary>
        /// Opens a project file that another start of the program was given, once the open project is closed.
        /// </summary>
        private async void OnExternalFileRecieved(object sender, string fileName)
        {
            if (Session.IsProjectOpen && !await TryCloseProject(NotificationPopupType.ExternalFileUnsavedChanges))
            {
                return;
            }

            Session.DatabaseNames = DatabaseEngine.GetAvailableDatabases(Directories.GetAppDriveModelsDirectoryPath()).ToList();
            Session.PlatformCollection = DatabaseEngine.GetAvailablePlatforms(Session.DatabaseNames, Directories.GetAppDriveModelsDirectoryPath());
            ProjectToOpen = fileName;
            LoadProjectCommand.Execute(null);
        }

        private void BrowseForDirectory()
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog { SelectedPath = DefaultDirectory })
            {
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    DefaultDirectory = dialog.SelectedPath;
                }
            }
        }

        private void ProjectProperties_ProjectLocked(object sender, bool isLocked)
        {
            IsProjectLocked = isLocked;
            foreach (var page in Pages)
            {
                var diagram = ProgrammingScreen.GetDiagramForPage(page);
                if (diagram != null)
                {
                    diagram.IsEnabled = !isLocked;
                }
            }
        }

        #endregion Project

        #region Pages

        private void GoToPage(object page)
        {
            if (page is PageBase target && Pages.Contains(target))
            {
                ActivePage = target;
            }
        }

        /// <summary>
        /// Fills the page menu with the pages, the active one checked; a page chosen becomes the active page.
        /// </summary>
        public void UpdatePageSelectionMenu()
        {
            var menu = PageSelectionMenu ?? new ContextMenu();
            menu.Items.Clear();
            foreach (var page in Pages)
            {
                menu.Items.Add(new MenuItem { Header = page.Name, Command = GoToPageCommand, CommandParameter = page, IsChecked = page == ActivePage });
            }
            PageSelectionMenu = menu;
        }

        public bool IsSubroutineOutputBlock(int blockId)
        {
            return Pages.OfType<SubroutinePage>().Any(p => p.OutputBlock?.BlockId == blockId);
        }

        /// <summary>
        /// Sets a page's diagram up once its blocks are there: the project's lock and the snapping setting. A page
        /// rebuilt from the drive (keepPositions false) has blocks without places: they are laid out in columns by the
        /// longest chain of links that leads to them, inputs on the left, and the project is changed.
        /// </summary>
        public void UpdateLayout(PageBase page, BlockDiagram blockDiagram, bool keepPositions)
        {
            if (!keepPositions)
            {
                var blocks = page.GetAllBlocks().ToList();
                var column = blocks.ToDictionary(b => b, b => 0);
                var links = page.GraphSource.InternalLinks.Where(l => column.ContainsKey(l.Source) && column.ContainsKey(l.Target)).ToList();
                // Each pass lengthens the chains by one link at most; a loop of links stops after as many passes as blocks.
                for (int pass = 0; pass < blocks.Count; pass++)
                {
                    bool moved = false;
                    foreach (var link in links.Where(l => column[l.Target] <= column[l.Source]))
                    {
                        column[link.Target] = column[link.Source] + 1;
                        moved = true;
                    }
                    if (!moved)
                    {
                        break;
                    }
                }

                foreach (var columnBlocks in blocks.GroupBy(b => column[b]))
                {
                    int row = 0;
                    foreach (var block in columnBlocks.OrderBy(b => b.Number))
                    {
                        block.Position = new Point(LayoutOrigin.X + columnBlocks.Key * LayoutColumnWidth, LayoutOrigin.Y + row++ * LayoutRowHeight);
                    }
                }
                MarkProjectChanged();
            }

            if (blockDiagram != null)
            {
                blockDiagram.IsEnabled = !IsProjectLocked;
                blockDiagram.IsSnapToItemsEnabled = IsSnapToItemsEnabled;
            }
            UpdateConnectionCount();
        }

        #endregion Pages

        #region Analog Outputs and Simulated Values

        /// <summary>
        /// Finds the block each analog output is sent from by the value of the output's select parameter, and shows
        /// each block's "send to" choice from its parameters.
        /// </summary>
        private void InitializeAnalogOutputLinkages()
        {
            lock (analogOutputLinkages)
            {
                analogOutputLinkages.Clear();
                foreach (var analogOutput in DatabaseEngine.GetAnalogOutputs())
                {
                    var value = ParameterEngine.GetParameterInfo(analogOutput.ParameterId)?.CurrentValue;
                    SetTemplateParameters(analogOutput.ParameterId, value);
                    analogOutputLinkages[analogOutput.ParameterId] = TemplateBlocks.FirstOrDefault(t =>
                        t.AnalogOutputParameterIdsAndValues.TryGetValue(analogOutput.ParameterId, out var selectingValue) && selectingValue == value);
                }
            }

            foreach (var templateBlock in TemplateBlocks.Where(t => t.IsAnalogOutputAssignable).ToList())
            {
                templateBlock.UpdateAnalogOutputSelectedValue();
            }
        }

        /// <summary>
        /// The user sent the block's value elsewhere: the output it held goes back to its default, and the chosen output's
        /// select parameter takes the block's value (taking the output from a block that held it).
        /// </summary>
        private void ProgrammingViewModel_UpdateAnalogOutputLinkages(object sender, AnalogOutputSelectValue selectValue, TemplateBlock block)
        {
            TemplateBlock previousBlock = null;
            lock (analogOutputLinkages)
            {
                foreach (var heldOutput in analogOutputLinkages.Where(l => l.Value == block).Select(l => l.Key).ToList())
                {
                    analogOutputLinkages[heldOutput] = null;
                    SetAnalogOutputParameter(heldOutput, ParameterEngine.GetParameterInfo(heldOutput).DefaultValue);
                }

                var outputId = selectValue == null || selectValue.Order == 0 ? null : DatabaseEngine.GetAnalogOutputParameterId(selectValue.Value);
                if (outputId != null && block.AnalogOutputParameterIdsAndValues.TryGetValue(outputId, out var value))
                {
                    analogOutputLinkages.TryGetValue(outputId, out previousBlock);
                    SetAnalogOutputParameter(outputId, value);
                    analogOutputLinkages[outputId] = block;
                }
            }

            if (previousBlock != null && previousBlock != block)
            {
                previousBlock.UpdateAnalogOutputSelectedValue();
            }
            MarkProjectChanged();
        }

        /// <summary>
        /// Sets the parameter in the parameter engine and in the template blocks that show it.
        /// </summary>
        private void SetAnalogOutputParameter(string name, int value)
        {
            ParameterEngine.SetParameterValue(name, value);
            SetTemplateParameters(name, value);
        }

        private void SetTemplateParameters(string name, int? value)
        {
            if (value == null)
            {
                return;
            }
            foreach (var parameter in TemplateBlocks.SelectMany(t => t.Parameters).OfType<RegularParameter>().Where(p => p.Name == name))
            {
                parameter.CurrentValue = value.Value;
            }
        }

        /// <summary>
        /// A simulated value the user entered goes to the running simulation while the block forces it.
        /// </summary>
        private void ProgrammingViewModel_SimulatedValueChanged(object sender, double value, TemplateBlock block)
        {
            if (block.ForceEnabled)
            {
                WriteSimulatedValue(block);
            }
        }

        /// <summary>
        /// Forcing the block's simulated value writes it to the running simulation at once.
        /// </summary>
        private void ProgrammingViewModel_ForceEnabledChanged(object sender, bool forceEnabled, TemplateBlock block)
        {
            if (forceEnabled)
            {
                WriteSimulatedValue(block);
            }
        }

        /// <summary>
        /// Writes the block's simulated value to its output in the simulated drive: a logic value whole, another
        /// times 100.
        /// </summary>
        private void WriteSimulatedValue(TemplateBlock block)
        {
            var output = block.OutputPorts.FirstOrDefault();
            if (CommunicationEngine.IsSimulationActive && block.IsCommPort && output != null)
            {
                CommunicationEngine.SetSimulatedValue(output.Value, block.IsLogicBlock ? Convert.ToInt32(block.SimulatedValue) : Convert.ToInt32(block.SimulatedValue * 100));
            }
        }

        #endregion Analog Outputs and Simulated Values

        #region Users

        private void UpdateMaxAllowedConnections(object sender, EventArgs e)
        {
            FirePropertyChanged(nameof(MaxAllowedConnections));
            FirePropertyChanged(nameof(MemoryUsage));
        }

        private void UpdateSecondaryUserList(object sender, EventArgs e)
        {
            var secondaryUserNames = new SynchronizedObservableCollection<string>();
            secondaryUserNames.AddRange(Session.UserInfo.SecondaryUsers);
            SecondaryUserNames = secondaryUserNames;
            FirePropertyChanged(nameof(IsUploadEnabled));
        }

        #endregion Users

        #region Drive State and Communication Engines

        private void UpdateCpuLoad(object sender, double cpuLoad)
        {
            CpuLoad = cpuLoad;
        }

        private void UpdateIsConnected(object sender, bool isConnected)
        {
            IsConnected = isConnected;
        }

        private void ResetDownloadProgress()
        {
            Progress = 0;
            ProgressDescription = CultureManager.GetLocalizedString("Busy_Downloading_Prepare");
        }

        private void UpdateDownloadProgress(object sender, double part)
        {
            AddProgress(part);
        }

        /// <summary>
        /// Adds a part done; parts come from several threads at once.
        /// </summary>
        private void AddProgress(double part)
        {
            lock (progressLock)
            {
                Progress = Math.Min(100, Progress + part);
            }
        }

        private void UpdateDownloadDescription(object sender, DownloadStage stage)
        {
            switch (stage)
            {
                case DownloadStage.Verifying:
                    ProgressDescription = CultureManager.GetLocalizedString("Busy_Downloading_CheckExisting");
                    break;
                case DownloadStage.DeleteProgram:
                    ProgressDescription = CultureManager.GetLocalizedString("Busy_Downloading_Prepare");
                    break;
                case DownloadStage.Parameters:
                    ProgressDescription = CultureManager.GetLocalizedString("Busy_Downloading_WriteRelated");
                    break;
                case DownloadStage.Upload:
                    ProgressDescription = CultureManager.GetLocalizedString("Busy_Downloading_ReadRelated");
                    break;
                case DownloadStage.Connector:
                    ProgressDescription = CultureManager.GetLocalizedString("Busy_Downloading_WriteConnection");
                    break;
                default:
                    ProgressDescription = CultureManager.GetLocalizedString("Busy_Downloading_Finish");
                    break;
            }
        }

        private void ResetUploadProgress()
        {
            Progress = 0;
            ProgressDescription = CultureManager.GetLocalizedString("Busy_Uploading");
        }

        private void UpdateUploadProgress(object sender, double part)
        {
            AddProgress(part);
        }

        private void UpdateProgressDescription(object sender, UploadStage stage)
        {
            ProgressDescription = CultureManager.GetLocalizedString(stage == UploadStage.ReadConnectors ? "Busy_Uploading" : "Upload_InProgress");
        }

        private void On_DriveStateEngine_ConnectionLost(object sender, EventArgs e)
        {
            IsConnected = false;
            MonitorActive = false;
            PromptAndRun(NotificationPopupType.ConnectionLost, answer => answer == MessageBoxResult.Yes ? ConnectToDriveCommand : null);
        }

        private void On_DriveStateEngine_ConnectionOpenFailed(object sender, EventArgs e)
        {
            PromptAndRun(NotificationPopupType.ConnectionOpenFailed, answer => answer == MessageBoxResult.Yes ? ConnectToDriveCommand : null);
        }

        /// <summary>
        /// A download found another program on the drive: Yes overwrites it.
        /// </summary>
        private void On_DriveStateEngine_DifferentProgramDetected(object sender, EventArgs e)
        {
            PromptAndRun(NotificationPopupType.DownloadDifferentProgramDetected, answer => answer == MessageBoxResult.Yes ? DownloadProgramOverwriteCommand : null);
        }

        /// <summary>
        /// Monitoring found another program on the drive: Yes downloads this one.
        /// </summary>
        private void On_DriveStateEngine_DifferentProgramDetectedForMonitoring(object sender, EventArgs e)
        {
            PromptAndRun(NotificationPopupType.MonitorDifferentProgramDetected, answer => answer == MessageBoxResult.Yes ? DownloadCommand : null);
        }

        /// <summary>
        /// The drive's control parameters differ from the project's: write the project's, read the drive's, or
        /// monitor anyway.
        /// </summary>
        private void On_DriveStateEngine_DifferentRelatedParametersDetected(object sender, EventArgs e)
        {
            PromptAndRun(NotificationPopupType.DifferentApplicationDetected, answer =>
                answer == MessageBoxResult.Yes ? DownloadRelatedParametersOverwriteCommand
                : answer == MessageBoxResult.No ? UploadParametersCommand
                : answer == MessageBoxResult.OK ? ForceEnterMonitoringModeCommand
                : null);
        }

        /// <summary>
        /// The drive's program is disabled for want of a valid user: Yes adds a user.
        /// </summary>
        private void On_DriveStateEngine_DwezIsDisabled(object sender, EventArgs e)
        {
            PromptAndRun(NotificationPopupType.DwezIsDisabled, answer => answer == MessageBoxResult.Yes ? AddNewUserCommand : null);
        }

        private void On_CommunicationEngine_CmServerDeviceListNoUnavailable(object sender, EventArgs e)
        {
            Notify(NotificationPopupType.DeviceListUnavailable);
        }

        /// <summary>
        /// Shows the popup on the UI thread (the engines raise their events on theirs) and runs the command the answer
        /// picks, when it can run.
        /// </summary>
        private void PromptAndRun(NotificationPopupType type, Func<MessageBoxResult, ICommand> commandFor)
        {
            Application.Current.Dispatcher.InvokeAsync(async () =>
            {
                var command = commandFor(await Prompt(type));
                if (command?.CanExecute(null) == true)
                {
                    command.Execute(null);
                }
            });
        }

        #endregion Drive State and Communication Engines

        private void UpdateAutoUpdateProgress(object sender, DownloadProgressEventArgs e)
        {
            AutoUpdateInProgress = e.Percent < 100;
            AutoUpdatePercent = e.Percent;
            DownloadSpeed = AutoUpdateInProgress ? e.Speed : string.Empty;
        }
    }
}
