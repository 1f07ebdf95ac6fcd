namespace DriveWorksEZ.Screens
{
    using CustomControls;
    using DmcLib.Logging;
    using DmcLib.Threading;
    using Models;
    using SortDescription = System.ComponentModel.SortDescription;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;

    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Data;
    using DriveWorksEZ;
    using DriveWorksEZ.Base;
    using DriveWorksEZ.Core;
    using DriveWorksEZ.Base.Models;
    using DriveWorksEZ.CustomControls;
    using DriveWorksEZ.Enums;
    using DriveWorksEZ.UIHelperClasses;
    using DriveWorksEZ.Utilities;
    using Microsoft.Win32;   
    using Properties;
    using Telerik.Windows.Controls;
    using Telerik.Windows.Controls.Diagrams.Extensions.ViewModels;
    using Telerik.Windows.Diagrams.Core;
    
    using DmcLib;
    using Telerik.Windows.Controls.Layouts;
    using Enums;
    using Telerik.Windows.Controls.GridView;

    using System.Windows.Threading;

    /// <summary>
    /// Class ProgrammingViewModel.
    /// </summary>
    public partial class ProgrammingViewModel : ScreenViewModel
    {
        #region Close

        /// <summary>
        /// Tries to close the project.
        /// </summary>
        public async Task<bool> TryCloseProject(NotificationPopupType popupType = NotificationPopupType.ConnectionUnsavedChanges)
        {
            // Either the main window's flag or a detected project change triggers the prompt.
            // Cancel aborts the close; Yes saves first; No discards.
            if (MainWindowViewModel.HasUnsavedChanges || this.IsProjectModified(true) != ProjectModifiedFlags.NoChange)
            {
                MessageBoxResult promptResult = await Prompt(popupType);

                if (promptResult == MessageBoxResult.Cancel)
                {
                    return false;
                }
                else if (promptResult == MessageBoxResult.Yes)
                {
                    this.SaveProject();
            }
            }

            // The flag is cleared on the UI thread in every path that closes, including after No.
            Application.Current.Dispatcher.Invoke(() => MainWindowViewModel.HasUnsavedChanges = false);
            this.ForceCloseProject();
            
            return true;
        }

        /// <summary>
        /// Forces the close project.
        /// </summary>
        public void ForceCloseProject()
        {
            this.CloseProject();
        }

        /// <summary>
        /// Closes the project.
        /// </summary>
        public void CloseProject()
        {
            this.IsDecompiling = false;
            #region Disconnect

            if (this.IsConnected)
            {
                this.DisconnectFromDrive();
            }

            #endregion

            #region Remove blocks from all pages

            foreach (var page in this.Pages)
            {
                // Handlers are detached before the graph is cleared, so clearing raises nothing
                // back into this view model.
                page.BlockSelected -= this.Page_BlockSelected;
                page.NumConnectionsChanged -= this.Page_NumConnectionsChanged;
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // The diagram source is bound to the UI, so it is cleared on the dispatcher
                    // thread.
                    page.GraphSource.Clear();
                });
            }
            #endregion

            #region Clear collections

            // Pages are cleared only after the loop, since clearing during foreach would
            // invalidate the enumerator.
            this.Pages.Clear();

            #endregion

            #region Reset collections and properties

            this.ActivePage = null;
            this.ActiveBlockDiagram = null;
            this.NumConnections = 0;
            this.SearchResultsView = null;

            this.CompilationErrors?.Clear();
            
            #endregion

            this.CloseProjectEnvironment();

            // Destroy the session since every new project should start a new session.
            Session.ClearSessionData();
        }

        #endregion

        #region Create

        /// <summary>
        /// Creates the new project.
        /// </summary>
        /// <param name="projectInfo">The project information.</param>
        public void CreateNewProject(ProjectInfo projectInfo)
        {
            this.IsNewProject = true;

            // First, set the current project to the given project
            // Note: Though a projet has not yet been created, this action needs to be performed before connecting to the drive
            Session.ProjectInfo = projectInfo;
            Session.ProjectInfo.Properties.UserID = Session.UserInfo.PrimaryUser;
            // CompilerMode defaults to 1 only when unset; an existing value is kept.
            Session.ProjectInfo.Properties.CompilerMode = Session.ProjectInfo.Properties.CompilerMode ?? 1;

            // Save the user settings
            Settings.Default.DriveModel = projectInfo.DriveModel;
            Settings.Default.Save();

            // Second, connect to start the environment
            if (this.InitializeProjectEnvironment(Session.ProjectInfo.DriveModel, Session.ProjectInfo.SelectedPlatform, newProject: true))
            {
                // Add a default page for the new project
                if (!this.IsDecompiling)
                {
                    this.AddPage();
                }

                this.InitializeAnalogOutputLinkages();

                this.UpdateBitParameters();
            }
            else
            {
                this.Notify(NotificationPopupType.ModelFileMissing);

                // A failure while closing after a failed initialization is logged, not rethrown.
                try
                {
                    this.ForceCloseProject();
                }
                catch (Exception ex)
                {
                    EventLog.LogError("Failed to close project:", ex);
                }
            }
        }

        #endregion

        #region Save/Modify Properties

        /// <summary>
        /// Updates the project properties and save.
        /// </summary>
        /// <param name="projectInfo">The project information.</param>
        public async void UpdateProjectPropertiesAndSave(ProjectInfo projectInfo)
        {
            // The initial value is never read. It is overwritten on the UI thread before the
            // comparison.
            ProjectModifiedFlags projectModifiedFlag = ProjectModifiedFlags.UncompiledError;

            if (Session.ProjectInfo.DriveModel != projectInfo.DriveModel || Session.ProjectInfo.SelectedPlatform != projectInfo.SelectedPlatform)
            {
                // Invoke blocks until the check completes on the UI thread, so the flag is set
                // before it is tested.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    projectModifiedFlag = this.IsProjectModified(true);
                });
                if (projectModifiedFlag != ProjectModifiedFlags.NoChange)
                {
                    MessageBoxResult promptResult = await this.Prompt(NotificationPopupType.ConvertProject);

                    // Cancel leaves drive, platform and properties untouched. No converts without
                    // saving the current project first.
                    if (promptResult != MessageBoxResult.Cancel)
                    {
                        if (promptResult == MessageBoxResult.Yes)
                        {
                            // First save the project before changing the drive.
                            // This is necessary because the user elected to save the project, and saving the project will recompile the project
                            // If the user elected to not save, then the compile status will not change
                            this.SaveProject();

                            // Save current drive parameters
                            ProjectInfo temp = projectInfo;
                            // The target model and platform are held in locals. The properties are
                            // then saved under the current drive, and the target values are
                            // restored before conversion.
                            string tempDriveModel = projectInfo.DriveModel, tempPlatform = projectInfo.SelectedPlatform;
                            temp.DriveModel = Session.ProjectInfo.DriveModel;
                            temp.SelectedPlatform = Session.ProjectInfo.SelectedPlatform;
                            this.SaveProjectProperties(temp);

                            // Switch back to the project to use correct parameters during conversion
                            temp.DriveModel = tempDriveModel;
                            temp.SelectedPlatform = tempPlatform;
                        }

                        // Second, convert to the new drive
                        this.ConvertProjectTo(projectInfo.DriveModel, projectInfo.SelectedPlatform);

                        // Block scan time limits are not in the new drive model, so force Scan Time to 1 ms
                        if (!this.GetAnyScanTimeLimits())
                        {
                            // A target drive with no scan-time limits gets a scan time of 1.
                            projectInfo.Properties.ScanTime = 1;
                        }

                        if (projectInfo.Properties.IsPublicProject == true)
                        {
                            projectInfo.Properties.PublicMessageAlreadyDisplayed = true;
                        }

                        // Last, save project
                        this.SaveProjectProperties(projectInfo);
            }
        }
        else
        {
                    // This must be read before conversion; afterwards the engine reports the new
                    // drive.
                    bool currentDriveHasScanTime = this.DatabaseEngine.GetDriveModelInfo().IsScantimeEnabled;

                    // Only convert drives. This re-initializes everything that the view model expects
                    this.ConvertProjectTo(projectInfo.DriveModel, projectInfo.SelectedPlatform);

                    // The new drive has scan time and the current drive did not have
                    if (!currentDriveHasScanTime && this.DatabaseEngine.GetDriveModelInfo().IsScantimeEnabled)
        {
                        // The drive default scan time is applied only when moving from a drive
                        // without scan time to one with it.
                        int defaultScantime = this.DriveStateEngine.GetDefaultScantime();
                        projectInfo.Properties.ScanTime = defaultScantime;
                    }

                    // Although the drive has not changed, the project save path may be different so always call SaveProjectProperties
                    this.SaveProjectProperties(projectInfo);
                }
            }
        else
        {
                // With drive and platform unchanged, only the properties are saved.
                this.SaveProjectProperties(projectInfo);
                }
        }

        public bool GetAnyScanTimeLimits()
        {
            // This is true when the current drive defines any scan-time limits. After conversion
            // it reflects the new drive.
            return this.DatabaseEngine.GetScanTimeConnectionLimits().Any();
            }

        /// <summary>
        /// Saves the state of the modified project properties.
        /// </summary>
        /// <param name="projectInfo">The project information.</param>
        public async void SaveProjectProperties(ProjectInfo projectInfo)
        {
            bool validPathcheck = false;
            try
            {
                // The combined path is discarded. The call only serves to throw ArgumentException
                // when directory or name holds invalid path characters.
                Path.Combine(projectInfo.Directory, projectInfo.Name + ".Q2DProj");
            }
            catch (ArgumentException)
            {
                validPathcheck = true;
            }

            // On an invalid name or path nothing is saved and only the popup is shown.
            if (validPathcheck || projectInfo.Name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                MainWindowViewModel?.ShowNotificationPopup(NotificationPopupType.ProjectInfo_ProjectNameFlagError);
                return;
            }

            bool closeAndReopenProject = false;
            // string.Equals here is ordinal and case-sensitive, so a change in letter case alone
            // counts as a new location.
            if (!string.Equals(Session.ProjectInfo.Directory, projectInfo.Directory) ||
                !string.Equals(Session.ProjectInfo.Name, projectInfo.Name))
            {
                // The project has been saved to a new directory
                // Set the user to the currently logged in user because this is a new project that the currently logged in user owns
                // By not doing so, this project might be in read only mode as a result of the previous owners info being inside
                if (Session.ProjectInfo.Properties.UserID != Session.UserInfo.PrimaryUser)
                {
                    projectInfo.Properties.UserID = Session.UserInfo.PrimaryUser;
                    // Reopening is needed only when ownership moves to the current user.
                    closeAndReopenProject = true;
                }
            }

            // Set the new ProjectInfo in Session
            Session.ProjectInfo = projectInfo;

            // SaveProject will flush Session.ProjectInfo to the file system
            this.SaveProject();

            if (closeAndReopenProject)
            {
                // Close and reopen the project
                // Unsaved changes already handled during SaveProject
                await this.TryCloseProject();
          
                ProjectToOpen = Path.Combine(projectInfo?.Directory, projectInfo?.Name + ".Q2DProj");
                // Through the busy command, as the open dialog does, so the busy layer is cleared after the load.
                LoadProjectCommand.Execute(null);
            }
        else
        {
                // Apply the project settings if connected to a drive
                this.DriveStateEngine.SetPublicProject(projectInfo.Properties.IsPublicProject);
                // A missing software ID is sent as -1.
                this.DriveStateEngine.SetSoftwareId(projectInfo.Properties.SoftwareId ?? -1);

                // A negative scan time is not sent to the drive.
                if (projectInfo.Properties.ScanTime >= 0)
                {
                    this.DriveStateEngine.SetScanTime((ushort)projectInfo.Properties.ScanTime);
            }
        }
        }
        #endregion

        #region Simulation

        /// <summary>
        /// Simulations the start.
        /// </summary>
        public void SimulationStart()
        {
            // The interval falls back to 500 when the drive model info or its interval is null.
            uint simulationInterval = (uint)(this.DatabaseEngine.GetDriveModelInfo()?.SimulationInterval ?? 500);

            uint numSteps = 0;
            bool simulationStarted = this.CommunicationEngine.StartSimulation(numSteps, simulationInterval);

            if (!simulationStarted)
            {
                EventLog.LogError("Failed to start simulating. Frequency: {0}. Interval: {1}.", numSteps, simulationInterval);

                // After a failed start, stop is attempted so the engine is not left partly
                // started. A second failure is only logged.
                if (!this.CommunicationEngine.StopSimulation())
                {
                    EventLog.LogError("Stop simulating is called when start simulation fails. This operation failed as well.");
                }
            }

            // Running is set only on a successful start; otherwise the status returns to
            // DeInitialized.
            this.SimulationStatus = simulationStarted ? SimulationStatus.Running : SimulationStatus.DeInitialized;
        }

        /// <summary>
        /// Simulations the stop.
        /// </summary>
        public void SimulationStop()
        {
            if (this.CommunicationEngine.StopSimulation())
            {
                // The status changes only when the engine confirms the stop.
                this.SimulationStatus = SimulationStatus.DeInitialized;
            }
        }

        /// <summary>
        /// Simulations the step.
        /// </summary>
        public void SimulationStep()
        {
            uint simulationInterval = (uint)(this.DatabaseEngine.GetDriveModelInfo()?.SimulationInterval ?? 500);
            // Selected scan time is matched on SelectValue. Without a match the multiplier is 1.
            IScanTimeConnectionLimit selectedScantime = this.DatabaseEngine.GetScanTimeConnectionLimits().FirstOrDefault(st => st.SelectValue == this.SelectedScanTime);
            
            uint numSteps = (uint)(selectedScantime?.SingleStepMultiplier ?? 1);
            // For example, a multiplier of 4 and a user step count of 3 gives 12 steps.
            numSteps *= this.UserStepCount;

            if (this.CommunicationEngine.StepSimulation(numSteps, simulationInterval))
            {
                this.SimulationStatus = SimulationStatus.Step;
            }
        }

        /// <summary>
        /// Simulations the reset.
        /// </summary>
        public void SimulationReset()
        {
            this.SimulationResetInvoked = true;

            this.SetBusy(BusyPopupType.Generic);

            // Stop is called only when a simulation is in some active state.
            if (this.SimulationStatus != SimulationStatus.DeInitialized)
            {
            this.SimulationStop();
            }

            // The drive state and communication engines are torn down before reconnecting, so the
            // reset starts from a fresh connection.
            this.DriveStateEngine.Disconnect();
            this.CommunicationEngine.Deinitialize();

            this.ConnectToDrive();

            this.UnsetBusy();
        }

        #endregion

        /// <summary>
        /// Convert current project to new drive model
        /// </summary>
        /// <param name="targetDriveModel"></param>
        public void ConvertProjectTo(string targetDriveModel, string targetPlatform)
        {
            this.SetBusy(BusyPopupType.Generic);

            // Deselection runs on the UI thread. A failure is logged so the conversion still
            // proceeds.
            Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    this.ActiveBlockDiagram?.DeselectAll();

                    if (this.ActivePage != null)
                    {
                        this.ActivePage.BlockPropertiesBlock = null;
                    }
                }
                catch (Exception ex)
                {
                    DmcLib.Logging.EventLog.LogError("Failed to deselect blocks current page:", ex);
                }
             });

            // Extract block instances from the page models
            var sourceBlockModels = new HashSet<BlockModel>();
            var sourceTemplateBlocks = new HashSet<TemplateBlock>();
            
            this.Pages.ForEach(p =>
            {
                var blockList = p.GetAllBlocks().ToList();
                sourceBlockModels.AddRange(blockList);
                sourceTemplateBlocks.AddRange(blockList.Select(pb => pb.TemplateBlock));
            });

            // Analog out select value
            Dictionary<TemplateBlock, AnalogOutputSelectValue> templateBlocksWithAnalogOutputSelectValues = new Dictionary<TemplateBlock, AnalogOutputSelectValue>();
            Dictionary<TemplateBlock, double> templateBlocksWithSimValues = new Dictionary<TemplateBlock, double>();

            foreach (TemplateBlock templateBlock in this.TemplateBlocks)
            {
                // Only a selection other than the default "send to" entry is cached. The check
                // compares against the localized string, so it depends on the current UI culture.
                if (templateBlock.AnalogOutputSelectedValue != null && templateBlock.AnalogOutputSelectedValue.DropdownValue != CultureManager.GetLocalizedString("BlockProperties_DefaultSendTo"))
                {
                    templateBlocksWithAnalogOutputSelectValues.Add(templateBlock, templateBlock.AnalogOutputSelectedValue);
                }

                if (templateBlock.SimulatedInputEnabled)
                {
                    templateBlocksWithSimValues.Add(templateBlock, templateBlock.SimulatedValue);
                }
            }
        
            // Parameter values are read by distinct name before the engines are deinitialized.
            // They are written back by name after the new environment is initialized.
            IList<ParameterInfo> cachedParameters = this.ParameterEngine.GetAllParameterInfo(this.TemplateBlocks.SelectMany(t => t.Parameters).Select(p => p.Name).Distinct().ToList());

            this.DatabaseEngine.Deinitialize();

            this.ConsoleExpanded = false;
            this.SelectedTab = null;
            this.CompilationStatus = CompilationStatus.Uncompiled;
            this.TemplateBlocks.Clear();
            this.BlockTabs.Clear();
            this.BlockSubTabs.Clear();

            this.CompilationEngine.Deinitialize();
            this.ParameterEngine.Deinitialize();
            this.DatabaseEngine.Deinitialize();
            this.DriveStateEngine.Deinitialize(true);

            // The subroutine count is taken before initialization so a drive exposing fewer
            // routines can be detected afterwards.
            int numOriginalRoutines = this.availableSubroutines.Count;

            this.InitializeProjectEnvironment(targetDriveModel, targetPlatform, false);

            bool changedDriveExposedToFewerRoutines = false;
            if (numOriginalRoutines > this.availableSubroutines.Count)
            {
                // For each missing subroutine port, find the page subroutine and deleted it
                for (int i = numOriginalRoutines; i > this.availableSubroutines.Count; --i)
                {
                    PageBase pageToDelete = this.Pages.FirstOrDefault(p => p is SubroutinePage && ((SubroutinePage)p).PortID == i);
                    if (pageToDelete != null)
                    {
                        this.DeletePage(pageToDelete.ID, true);
                    }
                }

                changedDriveExposedToFewerRoutines = true;
                this.OutputConsole.Print(CultureManager.GetLocalizedString("ConsoleMessageBody_NoAvailableSubroutinePorts"));
            }

            List<IBlock> targetDriveModelBlocks = this.DatabaseEngine.GetBlocks().ToList();
            // Subroutine template blocks are never reported as missing here. Any other block whose
            // BlockId the target drive lacks is removed.
            List<TemplateBlock> sourceBlocksMissingFromTarget = sourceTemplateBlocks.Where(s => !(s is SubroutineTemplateBlock) && targetDriveModelBlocks.All(t => t.Id != s.BlockId)).ToList();
            if (sourceBlocksMissingFromTarget.Any())
            {
                // This flag also covers removed blocks. Either cause expands the console and shows
                // the missing-blocks notification.
                changedDriveExposedToFewerRoutines = true;
                this.RemoveMissingBlocks(sourceBlocksMissingFromTarget);
            }

            // Rebinding runs after missing blocks are removed, so every remaining block is looked
            // up in the new template set.
            this.ReplaceTemplateBlocksOnPage();

            // Set parameters
            foreach (ParameterInfo parameter in cachedParameters)
            {
                this.ParameterEngine.SetParameterValue(parameter.Name, parameter.CurrentValue);
            }

            // Analog out select value
            Parallel.ForEach(templateBlocksWithAnalogOutputSelectValues, (templateBlockWithAnalogOutput) =>
            {
                try
                {
                    TemplateBlock destTemplateBlock = this.TemplateBlocks.FirstOrDefault(t => t.BlockId == templateBlockWithAnalogOutput.Key.BlockId);
                    if (destTemplateBlock != null)
                    {
                        destTemplateBlock.AnalogOutputSelectedValue = templateBlockWithAnalogOutput.Value;
                    }
                }
                catch (Exception exception)
                {
                    EventLog.LogError("Failed to set analog output selected value. Exception: {0}", exception);
                }
            });

            Parallel.ForEach(templateBlocksWithSimValues, (simulatedValuePair) =>
            {
                try
                {
                    TemplateBlock destTemplateBlock = this.TemplateBlocks.FirstOrDefault(t => t.BlockId == simulatedValuePair.Key.BlockId);
                    if (destTemplateBlock != null)
                    {
                        destTemplateBlock.SimulatedValue = simulatedValuePair.Value;
                        // The synced user comment is copied from the old template block along with
                        // the simulated value.
                        destTemplateBlock.SyncedUserComment = simulatedValuePair.Key.SyncedUserComment;
                    }
                }
                catch (Exception exception)
                {
                    EventLog.LogError("Failed to set analog output selected value. Exception: {0}", exception);
                }
            });

            if (changedDriveExposedToFewerRoutines)
            {
                this.ConsoleExpanded = true;
                this.Notify(NotificationPopupType.ConversionErrorsDetected);
            }

            // Update connection count
            this.UpdateConnectionCount();
            // The property is raised again after the linkage and bit-parameter updates, so
            // bindings see the final value.
            this.FirePropertyChanged("MaxAllowedConnections");

            this.InitializeAnalogOutputLinkages();

            this.UpdateBitParameters();

            this.FirePropertyChanged("MaxAllowedConnections");

            this.UnsetBusy();
        }

        /// <summary>
        /// Replaces the page blocks after converting to new drive
        /// </summary>
        private void ReplaceTemplateBlocksOnPage()
        {
            foreach (var page in this.Pages)
            {
                // We are changing the template blocks so we need to "clone" all the blocks (i.e., re-find the matching template block in the new drive model)
                // To do this, we first find the "new" template block in the ViewModel.TemplateBlocks
                // Find all the blocks that point at that template block in the source
                // and "Clone" it by setting the correct TemplateBlock property in pageBlock
                // Then find all links

                foreach (var block in page.GetAllBlocks().ToList())
                    {
                        // The match is by BlockId. A block with no match in the new drive keeps
                        // its old template and ports.
                        TemplateBlock correctTemplateBlock = this.TemplateBlocks.FirstOrDefault(t => t.BlockId == block.TemplateBlock.BlockId);
                        if (correctTemplateBlock != null)
                        {
                            Parallel.ForEach(page.GraphSource.InternalItems.OfType<BlockModel>().Where(i => i?.TemplateBlock?.BlockId == block?.TemplateBlock?.BlockId).ToList(), (blockItem) =>
                            {
                                ((IBlock)blockItem).Ports = correctTemplateBlock.Ports;
                                // The user comment is saved across the TemplateBlock assignment
                                // and written back afterwards.
                                var savedComment = blockItem.UserComment;
                                blockItem.TemplateBlock = correctTemplateBlock;
                                blockItem.UserComment = savedComment;
                            });

                            foreach (BlockLinkModel connection in page.GraphSource.InternalLinks)
                            {
                                if (connection.Source.TemplateBlock == correctTemplateBlock)
                                {
                                    // Ports are remapped by Value. If the new template has no port
                                    // with that value, the link's port becomes null.
                                    connection.SourcePort = correctTemplateBlock.OutputPorts.FirstOrDefault(op => op.Value == connection.SourcePort?.Value);
                                }

                                if (connection.Target.TemplateBlock == correctTemplateBlock)
                                {
                                    connection.TargetPort = correctTemplateBlock.InputPorts.FirstOrDefault(ip => ip.Value == connection.TargetPort?.Value);
                                }
                            }
                        }
                    }
            }
        }

        /// <summary>
        /// Removes the missing blocks from the page and the project diagram.
        /// </summary>
        /// <param name="sourceBlocksMissingFromTarget">The source block model missing from target.</param>
        private void RemoveMissingBlocks(List<TemplateBlock> sourceBlocksMissingFromTarget)
        {
            // Now, find all of our blockmodels in our pages and delete them and any links
            // This is a situation that will rarely happen
            // It would happen when trying to convert from drive type that supports more block/port features to a drive type that does not (e.g., FC, iC2 -> iC2 mini)
            foreach (TemplateBlock sourceBlock in sourceBlocksMissingFromTarget)
            {
                this.Pages.ForEach(p =>
                    {
                        // This query is lazy. It is materialized inside the dispatcher call before
                        // removal, because removing items while enumerating them would throw.
                        IEnumerable<BlockModel> blocksToRemove = p.GraphSource.Items.OfType<BlockModel>().Where(i => i.TemplateBlock.BlockId == sourceBlock.BlockId);
                        Application.Current.Dispatcher.Invoke(() =>
                        {

                            blocksToRemove.ToList().ForEach(pb =>
                                {
                                    // Links touching the block are collected into a list and
                                    // removed before the block itself.
                                    p.GraphSource.Links.OfType<BlockLinkModel>().Where(l => l.Source == pb || l.Target == pb).ToList().ForEach(lr => p.GraphSource.RemoveLink(lr));
                                    p.GraphSource.RemoveItem(pb);
                                    this.OutputConsole.Print(string.Format(CultureManager.GetLocalizedString("ConsoleMessageBody_MissingBlock"), pb.TemplateBlock.DisplayName, p.Name));
                                });
                        });
                    });
            }
        }
    }
}
