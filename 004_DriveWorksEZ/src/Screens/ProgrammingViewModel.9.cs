/*
 * Handles the programming screen's drive operations: downloading and uploading the program and
 * parameters, erasing and resetting the drive, writing single parameters, switching between idle
 * and monitoring modes, and filtering blocks and search results by text. Most methods call
 * DriveStateEngine and then update the shared MonitorActive flag and the selected block's
 * parameters. Download and monitor paths that start with Compile only proceed when compilation
 * succeeded; otherwise they notify the user or clear MonitorActive. After a successful download or
 * an upload, monitoring is forced back on and the selected block is re-selected so its displayed
 * values come from the drive. Block and comment matching share one rule: each search word must
 * match at least one text field.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using DmcLib;
using DmcLib.Logging;
using DmcLib.Threading;
using DriveWorksEZ.Base;
using DriveWorksEZ.Base.Data;
using DriveWorksEZ.Core;
using DriveWorksEZ.CustomControls;
using DriveWorksEZ.Enums;
using DriveWorksEZ.Models;
using DriveWorksEZ.Popups;
using DriveWorksEZ.Utilities;
using Telerik.Windows.Controls.Diagrams;
using Telerik.Windows.Diagrams.Core;
using DriveWorksEZ.UIHelperClasses;

namespace DriveWorksEZ.Screens
{
    public partial class ProgrammingViewModel : ScreenViewModel
    {
        #region Private Methods


        #region Download Methods

        /// <summary>
        /// Downloads the specified ParameterID database and configuration file parameters.
        /// </summary>
        /// <param name="option">The option.</param>
        /// <param name="overwrite">if set to <c>true</c> [overwrite].</param>
        private void Download(DownloadOption option, bool overwrite)
        {
            // The connection check comes first, so when offline nothing is printed, progress is
            // not reset and the engine is never called.
            if (!IsConnected)
            {
                DriveStateEngine.Notify(NotificationPopupType.DownloadNoConnect);
                return;
            }

            OutputConsole.Print(CultureManager.GetLocalizedString("Download_Downloading"));
            // Progress is cleared before the engine call so the bar reflects only this download.
            ResetDownloadProgress();
            var result = DriveStateEngine.Download(option, overwrite);

            switch (result)
            {
                // Only this branch changes screen state; the other outcomes just print a message
                // and leave monitoring and the selection as they were.
                case DownloadResult.Success:
                    SetBusy(BusyPopupType.Download);
                    // Bit parameters are views over word parameters, so they are refreshed from
                    // the newly downloaded values before the block is re-selected.
                    UpdateBitParameters();
                    OutputConsole.Print(CultureManager.GetLocalizedString("Download_Success"));
                    // Enter Monitoring mode after download

                    MonitorActive = DriveStateEngine.SetMonitoringMode(true);
                    // Re-running the selection handler on the already-selected block reloads its
                    // properties so they show the downloaded values.
                    if (ActivePage?.SelectedBlock != null)
                    {
                        Page_BlockSelected(ActivePage, ActivePage.SelectedBlock);
                    }
                    Notify(NotificationPopupType.DownloadSuccessful);
                    break;
                case DownloadResult.DifferentProjectDetected:
                    OutputConsole.Print(CultureManager.GetLocalizedString("Download_DifferentProgramDetected"));
                    break;
                case DownloadResult.RelatedParamMismatch:
                    OutputConsole.Print(CultureManager.GetLocalizedString("Download_DifferentParametersDetected"));
                    break;
                default:
                    // The failure message receives the numeric value of the DownloadResult, so
                    // unexpected outcomes can be identified from the console.
                    OutputConsole.Print(string.Format(CultureManager.GetLocalizedString("Download_Failed"), (int)result));
                    break;
            }
        }

        /// <summary>
        /// Downloads the program.
        /// </summary>
        private void DownloadProgram()
        {
            // Compile runs first and its outcome is read back through CompilationStatus; a failed
            // compile is reported as an out-of-date file and nothing is sent to the drive.
            Compile();
            if (CompilationStatus == CompilationStatus.CompiledSuccessfully)
            {
                Download(DownloadOption.ControlAndConnectionHeader, false);
            }
            else
            {
                Notify(NotificationPopupType.SDWFileOutOfDate);
            }
        }

        /// <summary>
        /// Downloads the program only overwrite.
        /// </summary>
        private void DownloadProgramOnlyOverwrite()
        {
            // Sends everything with overwrite set and, unlike DownloadProgram, without compiling
            // first.
            Download(DownloadOption.All, true);
        }

        /// <summary>
        /// Downloads the program overwrite.
        /// </summary>
        private void DownloadProgramOverwrite()
        {
            // Same download option as DownloadProgram but with overwrite set and no compile step.
            Download(DownloadOption.ControlAndConnectionHeader, true);
        }

        /// <summary>
        /// Downloads the program and then enters monitoring mode.
        /// </summary>
        private void DownloadAndMonitor()
        {
            Compile();
            if (CompilationStatus == CompilationStatus.CompiledSuccessfully)
            {
                // Unlike DownloadProgram this sends only the connection header, with overwrite
                // set; Download itself turns monitoring on after success.
                Download(DownloadOption.ConnectionHeaderOnly, true);
            }
            else
            {
                Notify(NotificationPopupType.SDWFileOutOfDate);
            }
        }

        /// <summary>
        /// Downloads the related parameters overwrite.
        /// </summary>
        private void DownloadRelatedParametersOverwrite()
        {
            Download(DownloadOption.ControlHeaderOnly, true);
        }

        /// <summary>
        /// Uploads the parameters.
        /// </summary>
        private void UploadParameters()
        {
            // Repeats the post-download refresh: bit parameters are updated, monitoring is forced
            // on and the selected block is reloaded.
            DriveStateEngine.UploadRelatedParameters();
            // Update values of bit parameters
            UpdateBitParameters();

            // Re-enter Monitoring mode
            MonitorActive = DriveStateEngine.SetMonitoringMode(true);
            if (ActivePage?.SelectedBlock != null)
            {
                Page_BlockSelected(ActivePage, ActivePage.SelectedBlock);
            }
        }

        /// <summary>
        /// Downloads the related parameters upload.
        /// </summary>
        private void DownloadRelatedParametersUpload()
        {
            // Routes through Download, so the connection check and result handling also apply to
            // this upload-only option.
            Download(DownloadOption.UploadOnly, true);
        }

        /// <summary>
        /// Erases the drive program confirm.
        /// </summary>
        private async void EraseDriveProgramConfirm()
        {
            // First check if the drive is running, in that case show a warning message
            if (DriveStateEngine.IsDriveRunning())
            {
                // A running drive stops the flow before any prompt is shown.
                Notify(NotificationPopupType.DriveRunningWhileWriteAction);
                return;
            }

            // The prompt's answer selects the erase variant: Yes erases and resets parameters, No
            // erases only, and any other answer such as Cancel does nothing.
            var result = await Prompt(NotificationPopupType.DwezEraseProgram);

            if (result == MessageBoxResult.Yes)
            {
                EraseAndResetDriveProgramCommand.Execute(null);
            }
            else if (result == MessageBoxResult.No)
            {
                EraseDriveProgramCommand.Execute(null);
            }
        }

        /// <summary>
        /// Erases the and reset drive program confirm.
        /// </summary>
        private void EraseAndResetDriveProgramConfirm()
        {
            // First check if the drive is running, in that case show a warning message
            // if not, continue as usual
            Notify(DriveStateEngine.IsDriveRunning()
                ? NotificationPopupType.DriveRunningWhileWriteAction
                : NotificationPopupType.EraseAndResetDriveProgramPrompt);
        }

        /// <summary>
        /// Erases the drive program.
        /// </summary>
        private void EraseDriveProgram()
        {
            // Reports success or failure of the erase through a popup; no state on this view model
            // changes.
            Notify(DriveStateEngine.EraseDriveProgram()
                ? NotificationPopupType.EraseDriveProgramSuccessful
                : NotificationPopupType.EraseDriveProgramFailed);
        }

        /// <summary>
        /// Erases the and reset drive program.
        /// </summary>
        private void EraseAndResetDriveProgram()
        {
            // The && short-circuits, so the program is erased only if every parameter reset
            // succeeded; a failed reset reports EraseDriveProgramFailed without erasing.
            Notify(ResetParameters() && DriveStateEngine.EraseDriveProgram()
                ? NotificationPopupType.EraseDriveProgramSuccessful
                : NotificationPopupType.EraseDriveProgramFailed);
        }

        /// <summary>
        /// Resets all parameters to default.
        /// </summary>
        /// <returns><c>true</c> if successful, <c>false</c> otherwise.</returns>
        private bool ResetParameters()
        {
            // Get information about type of drive from communicationSetup view model
            var driveSeries = CommunicationSetupViewModel?.DriveSeries;
            // Either value may be null when no CommunicationSetupViewModel is set; they are passed
            // unchanged to DatabaseEngine.Initialize.
            var platform = CommunicationSetupViewModel?.Platform;
            ushort parameterValue = 0;

            // Initialize database engine with appropriate file
            if (DatabaseEngine.Initialize(Directories.GetAppDriveModelsDirectoryPath(), driveSeries, platform))
            {
                // Get a list of parameters that need reset
                var success = true;
                // success is combined with &= so one failure makes the result false, yet the loop
                // still attempts every remaining parameter.
                success &= DriveStateEngine.ResetSpecialParameters(); // IP-address and Node address have special reset values 
                var parametersToReset = DatabaseEngine.GetParametersToReset();
                foreach (var parameterName in parametersToReset)

                {
                    var parameterInfo = ParameterEngine.GetParameterInfo(parameterName);
                    CommunicationEngine.GetParameterValue(parameterInfo, false, out parameterValue);
                    // The database default is narrowed to ushort to match the 16-bit value read
                    // from the drive.
                    var defaultValue = (ushort)parameterInfo.DefaultValue;
                    var name = parameterInfo.Name;
                    // Parameters already at their default are skipped, as are names starting with
                    // "R" or "Q", which are never reset here.
                    if (defaultValue != parameterValue && !name.StartsWith("R") && !name.StartsWith("Q"))
                    {
                        try
                        {
                            // The drive write is tried first; ParameterEngine is used only when
                            // the drive write returns false, and the failure is logged only when
                            // both return false.
                            if (!CommunicationEngine.SetParameterValue(parameterInfo, false, defaultValue) &&
                                !ParameterEngine.SetParameterValue(name, defaultValue))
                            {
                                EventLog.LogError("Failed to set parameter {0} to default value.", parameterName);
                                success = false;
                            }
                        }
                        catch (Exception e)
                        {
                            // An exception is logged and marks the result false for this parameter
                            // only; the loop continues with the next one.
                            EventLog.LogError("Failed to set parameter {0} to default value. Exception: {1}", parameterName, e);
                            success = false;
                        }
                    }
                }
                return success;
            }
            // Returns false without resetting anything when the database cannot be initialized for
            // this drive series and platform.
            return false;
        }
        #endregion // Download Methods

        /// <summary>
        /// Accepts a RegularParameter, a BitParameter or an AnalogOutputSelectValue; any other
        /// object writes nothing but still refreshes the selected block and clears the busy popup.
        /// </summary>
        private void WriteParameterValue(object obj)
        {
            SetBusy(BusyPopupType.ParameterWrite);

            var templateParameter = obj as RegularParameter;
            if (templateParameter != null)
            {
                // The 16-bit value comes from the parameter's CurrentValue, which the UI has
                // already changed.
                var result = DriveStateEngine.ParameterWrite(templateParameter, (ushort)templateParameter.CurrentValue);

                // Show error popup
                if (result != WriteParameterResult.Success)
                {
                    Notify(NotificationPopupType.SetParameterFailed);
                }
            }
            else
            {
                var bitParameter = obj as BitParameter;
                if (bitParameter != null)
                {
                    // A bit parameter is written by finding its base word parameter by name among
                    // all template block parameters and writing that whole word; if no base
                    // parameter is found nothing is written.
                    templateParameter = TemplateBlocks.SelectMany(tb => tb.Parameters).OfType<RegularParameter>().
                        FirstOrDefault(p => p.Name == bitParameter.BaseParameterName);

                    if (templateParameter != null)
                    {
                        var result = DriveStateEngine.ParameterWrite(templateParameter,
                            (ushort)templateParameter.CurrentValue);
                        // Show error popup
                        if (result != WriteParameterResult.Success)
                        {
                            Notify(NotificationPopupType.SetParameterFailed);
                        }
                    }
                }
                else
                {
                    var selectValue = obj as AnalogOutputSelectValue;
                    if (selectValue != null)
                    {
                        // The select value is mapped to a parameter id by DatabaseEngine, and the
                        // parameter with that name is written using its current value.
                        templateParameter = TemplateBlocks.SelectMany(tb => tb.Parameters).OfType<RegularParameter>()
                            .FirstOrDefault(p => p.Name == DatabaseEngine.GetAnalogOutputParameterId(selectValue.Value));

                        if (templateParameter != null)
                        {
                            var result = DriveStateEngine.ParameterWrite(templateParameter,
                            (ushort)templateParameter.CurrentValue);
                            // Show error popup
                            if (result != WriteParameterResult.Success)
                            {
                                Notify(NotificationPopupType.SetParameterFailed);
                            }
                        }
                    }
                }
            }

            // The refresh runs after any write attempt, even a failed one, so the properties panel
            // shows what the drive now reports.
            if (ActivePage.SelectedBlock != null)
            {
                try
                {
                    UpdateBlockModelParameters(ActivePage.SelectedBlock);
                }
                catch (Exception e)
                {
                    // A refresh exception is caught here, so execution continues to UnsetBusy.
                    EventLog.LogError("Failed to write parameter value", e);
                    Notify(NotificationPopupType.SetParameterFailed);
                }
            }

            UnsetBusy();
        }

        private void UpdateBlockModelParameters(BlockModel selectedBlock)
        {
            // The template block's parameters are refreshed first; the analog output selection and
            // the parameter list are then recomputed from them.
            UpdateTemplateBlockParameters(selectedBlock.TemplateBlock);

            if (selectedBlock.TemplateBlock.IsAnalogOutputAssignable)
            {
                selectedBlock.TemplateBlock.UpdateAnalogOutputSelectedValue();
                selectedBlock.TemplateBlock.UpdateParameters();
            }

            // If the simulated value is enabled for presentation input parameter, write the value to the block parameter
            if (IsConnected && MonitorActive && selectedBlock.TemplateBlock != null && selectedBlock.TemplateBlock.SimulatedInputEnabled)
            {
                // The simulated input value is written only while connected and monitoring,
                // because only then is there a live drive to receive it.
                UpdateBlockSimulatedValue(selectedBlock);
            }
        }

        /// <summary>
        /// Builds the choices for an analog output selector. The first entry is always the
        /// localized default with value 0; database entries follow, sorted by their order.
        /// </summary>
        private SynchronizedObservableCollection<AnalogOutputSelectValue> GetAnalogOutputSelectValues(Dictionary<string, int> analogOutputDictionary)
        {
            var analogOutputSelectValues = new List<AnalogOutputSelectValue>();

            var result = new SynchronizedObservableCollection<AnalogOutputSelectValue>
            {
                new AnalogOutputSelectValue(CultureManager.GetLocalizedString("BlockProperties_DefaultSendTo"), 0) // Select value 0 means default value.
            };

            foreach (var key in analogOutputDictionary.Keys)
            {
                var selectValue = DatabaseEngine.GetAnalogOutputSelectValue(key);
                var order = DatabaseEngine.GetAnalogOutputSelectValueOrder(key);
                // Entries with a blank label or an order of 0 are dropped, leaving 0 to the
                // default entry; for example keys with orders 3, 0 and 1 produce the default, then
                // order 1, then order 3.
                if (!string.IsNullOrWhiteSpace(selectValue) && order != 0)
                {
                    analogOutputSelectValues.Add(new AnalogOutputSelectValue(selectValue, order));
                }
            }

            // OrderBy is a stable sort, so entries with equal order keep the dictionary's
            // enumeration order.
            result.AddRange(analogOutputSelectValues.OrderBy(a => a.Order).ToList());

            return result;
        }

        /// <summary>
        /// Maps each parameter id key to its select-value text, skipping keys whose text is blank;
        /// the keys come from a dictionary, so Add never sees a duplicate.
        /// </summary>
        private Dictionary<string, string> GetAnalogOutputParameterIdsAndSelectValues(Dictionary<string, int> analogOutputDictionary)
        {
            var result = new Dictionary<string, string>();

            foreach (var kvPair in analogOutputDictionary)
            {
                var selectValue = DatabaseEngine.GetAnalogOutputSelectValue(kvPair.Key);
                if (!string.IsNullOrWhiteSpace(selectValue))
                {
                    result.Add(kvPair.Key, selectValue);
                }
            }

            return result;
        }

        private void EnterIdleMode()
        {
            // MonitorActive becomes false only when the idle-mode request succeeds; if it fails
            // the screen keeps treating monitoring as active.
            MonitorActive = !DriveStateEngine.SetIdleMode();
        }

        private void EnterMonitoringMode()
        {
            // Monitoring requires a fresh successful compile; when it fails MonitorActive is
            // cleared and the drive is not contacted.
            Compile();
            if (CompilationStatus == CompilationStatus.CompiledSuccessfully)
            {
                // Unlike ForceEnterMonitoringMode, this call passes false as the first argument
                // along with the user list and true.
                MonitorActive = DriveStateEngine.SetMonitoringMode(false,
                                               AllUsers(),
                                               true);

                // When simulating, a failed entry into monitoring triggers a download, and that
                // download's success path turns monitoring on itself.
                if (CommunicationEngine.IsSimulationActive && !MonitorActive)
                {   // If an error occurred in the simulated mode, try downloading before moving on
                    DownloadCommand.Execute(null);
                }
            }
            else
            {
                MonitorActive = false;
            }
        }

        private void ForceEnterMonitoringMode()
        {
            // Passes only true, the same call Download and UploadParameters make after a transfer.
            MonitorActive = DriveStateEngine.SetMonitoringMode(true);
        }

        /// <summary>
        /// Filter for the block palette. Non-blank search text takes precedence and matches across
        /// all tabs, case-insensitively and not restricted to whole words; otherwise a block is
        /// kept only if its tab or sub-tab id equals the selected one.
        /// </summary>
        private bool TemplateBlocksByBlockTabsFilter(object obj)
        {
            var templateBlock = obj as TemplateBlock;
            if (templateBlock != null)
            {
                if (SearchText.Trim().Length > 0)
                {
                    return QueryMatch(templateBlock, SearchText, false, false);
                }

                if (SelectedTab is IBlockTab)
                {
                    var selectedTab = SelectedTab as IBlockTab;
                    return templateBlock.BlockTabId == selectedTab.Id;
                }

                if (SelectedTab is IBlockSubTab)
                {
                    var selectedTab = SelectedTab as IBlockSubTab;
                    return templateBlock.BlockSubTabId == selectedTab.Id;
                }
                // A selected item that is neither a block tab nor a sub-tab shows no blocks.
                return false;
            }
            return false;
        }

        /// <summary>
        /// Filter for the search-results view. Text and options are read from SearchViewModel each
        /// time the view evaluates an item; blank search text, or an item holding neither a
        /// BlockModel nor a CommentModel, is excluded.
        /// </summary>
        private bool SearchResultsByQueryStringFilter(object obj)
        {
            var templateBlock = obj as SearchResult;
            if (templateBlock != null)
            {
                if (SearchViewModel.SearchText.Trim().Length > 0)
                {
                    if (templateBlock.Block is BlockModel)
                    {
                        return QueryMatch((BlockModel)templateBlock.Block, SearchViewModel.SearchText,
                            SearchViewModel.IsMatchCase, SearchViewModel.IsMatchWholeWord);
                    }
                    if (templateBlock.Block is CommentModel)
                    {
                        return QueryMatch((CommentModel) templateBlock.Block, SearchViewModel.SearchText,
                            SearchViewModel.IsMatchCase, SearchViewModel.IsMatchWholeWord);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Queries the match.
        /// </summary>
        /// <param name="block">The block.</param>
        /// <param name="searchText">The search text.</param>
        /// <param name="matchCase">if set to <c>true</c> [match case].</param>
        /// <param name="matchWholeWord">if set to <c>true</c> [match whole word].</param>
        /// <returns></returns>
        private bool QueryMatch(TemplateBlock block, string searchText, bool matchCase, bool matchWholeWord)
        {
            // Starts as true, so a null block or a search with no words counts as a match.
            var result = true;
            if (block != null)
            {
                string[] searchWords;

                // Split with an empty separator array splits on whitespace; RemoveEmptyEntries
                // removes the gaps left by repeated spaces.
                searchWords = searchText.Split(new char[] { }, StringSplitOptions.RemoveEmptyEntries);
                searchWords = searchWords.Select(s => s.Replace("-", "")).ToArray(); // Remove dashes (hyphens)

                Regex[] searchRegEx = null;

                if (matchWholeWord)
                {
                    searchWords = searchWords.Select(s => @"\b" + s + @"\b").ToArray();
                }

                if (matchCase)
                {
                    searchRegEx = searchWords.Select(s => new Regex(Regex.Escape(s), RegexOptions.None)).ToArray();
                }
                else
                {
                    searchRegEx = searchWords.Select(s => new Regex(Regex.Escape(s), RegexOptions.IgnoreCase)).ToArray();
                }

                // Every word must match at least one field and the loop stops at the first word
                // that matches none; for example "speed ref" keeps a block only if both "speed"
                // and "ref" each appear in some field.
                foreach (var regex in searchRegEx)
                {
                    // Hyphens are removed from the display name as well as from the search words,
                    // so "AI-1" and "AI1" both match a display name of "AI-1"; the other fields
                    // are searched as stored.
                    result = (block.DisplayName != null && regex.IsMatch(block.DisplayName.Replace("-", ""))) ||
                        (block.Description != null && regex.IsMatch(block.Description)) ||
                        (block.GraphicTextLine1 != null && regex.IsMatch(block.GraphicTextLine1)) ||
                        (block.GraphicTextLine2 != null && regex.IsMatch(block.GraphicTextLine2));

                    if (!result)
                    {
                        break;
                    }
                }
            }
            return result;
        }

        private bool QueryMatch(BlockModel block, string searchText, bool matchCase, bool matchWholeWord)
        {
            var result = true;
            if (block != null)
            {
                string[] searchWords;

                searchWords = searchText.Split(new char[] { }, StringSplitOptions.RemoveEmptyEntries);
                // Each word loses its hyphens and is escaped before any whole-word \b anchors are
                // added, so those anchors keep their regex meaning.
                searchWords = searchWords.Select(s => Regex.Escape(s.Replace("-", ""))).ToArray(); // Remove dashes (hyphens)

                Regex[] searchRegEx = null;

                if (matchWholeWord)
                {
                    searchWords = searchWords.Select(s => @"\b" + s + @"\b").ToArray();
                }

                if (matchCase)
                {
                    searchRegEx = searchWords.Select(s => new Regex(s, RegexOptions.None)).ToArray();
                }
                else
                {
                    searchRegEx = searchWords.Select(s => new Regex(s, RegexOptions.IgnoreCase)).ToArray();
                }

                foreach (var regex in searchRegEx)
                {
                    // Same fields as the template-block overload, plus the user's comment on this
                    // placed block.
                    result = (block.TemplateBlock.DisplayName != null && regex.IsMatch(block.TemplateBlock.DisplayName.Replace("-", ""))) ||
                        (block.TemplateBlock.Description != null && regex.IsMatch(block.TemplateBlock.Description)) ||
                        (block.TemplateBlock.GraphicTextLine1 != null && regex.IsMatch(block.TemplateBlock.GraphicTextLine1)) ||
                        (block.TemplateBlock.GraphicTextLine2 != null && regex.IsMatch(block.TemplateBlock.GraphicTextLine2)) ||
                        (block.UserComment != null && regex.IsMatch(block.UserComment));

                    if (!result)
                    {
                        break;
                    }
                }
            }
            return result;
        }

        private bool QueryMatch(CommentModel comment, string searchText, bool matchCase, bool matchWholeWord)
        {
            var result = true;
            if (comment != null)
            {
                string[] searchWords;

                searchWords = searchText.Split(new char[] { }, StringSplitOptions.RemoveEmptyEntries);
                // Uses the same word preparation as the BlockModel overload: hyphens removed, then
                // escaped, then optional \b anchors.
                searchWords = searchWords.Select(s => Regex.Escape(s.Replace("-", ""))).ToArray(); // Remove dashes (hyphens)

                Regex[] searchRegEx = null;

                if (matchWholeWord)
                {
                    searchWords = searchWords.Select(s => @"\b" + s + @"\b").ToArray();
                }

                if (matchCase)
                {
                    searchRegEx = searchWords.Select(s => new Regex(s, RegexOptions.None)).ToArray();
                }
                else
                {
                    searchRegEx = searchWords.Select(s => new Regex(s, RegexOptions.IgnoreCase)).ToArray();
                }

                foreach (var regex in searchRegEx)
                {
                    // Only the comment's content text is searched, with hyphens removed to match
                    // the hyphen-free search words.
                    result = comment.Content.ToString() != null && regex.IsMatch(comment.Content.ToString().Replace("-", ""));

                    if (!result)
                    {
                        break;
                    }
                }
            }
            return result;
        }

        private void ZoomIn(object obj)
        {
            // The zoom change runs through the dispatcher, so the diagram is only touched on the
            // UI thread.
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (ActiveBlockDiagram != null)
                {
                    const double factor = 0.1;
                    const double upperBound = 2.5;

                    // Each step adds 0.1 and is clamped at 2.5; for example 2.45 becomes 2.55 and
                    // is then set to 2.5.
                    ActiveBlockDiagram.Zoom += factor;
                    if (ActiveBlockDiagram.Zoom >= upperBound)
                    {
                        ActiveBlockDiagram.Zoom = upperBound;
                    }
                }            
            });
        }

        private void ZoomOut(object obj)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                const double factor = 0.1;
                const double lowerBound = 0.1;

                if (ActiveBlockDiagram != null)
                {
                    // Each step subtracts 0.1 and is clamped at 0.1, so the diagram never reaches
                    // zero or negative zoom; for example 0.15 becomes 0.05 and is then set to 0.1.
                    ActiveBlockDiagram.Zoom -= factor;
                    if (ActiveBlockDiagram.Zoom <= lowerBound)
                    {
                        ActiveBlockDiagram.Zoom = lowerBound;
                    }
                }
            });
        }

        private void OpenHelp(object obj)
        {
            // A TemplateBlock is not itself an IBlock, so it is resolved to the database block
            // with the same id before its help link is used.
            var block = obj as IBlock;

            if (block == null)
            {
                var templateBlock = obj as TemplateBlock;
                block = DatabaseEngine.GetBlocks().FirstOrDefault(b => b.Id == templateBlock?.BlockId);
            }

            if (block != null)
            {
                try
                {
                    // Failures opening the help topic are logged and not shown to the user.
                    HelpProvider.ShowHelpTopic(block.HelpFileLink, GetHelpFilePath());
                }
                catch (Exception e)
                {
                    EventLog.LogError("Failed to open help file. Exception: {0}", e);
                }
            }
        }

        private void ProgrammingViewModel_ProjectPropertiesSaved(object sender, ProjectInfo projectInfo)
        {
            // After the project info is saved, a change notification is raised so bindings re-read
            // MaxAllowedConnections.
            UpdateProjectPropertiesAndSave(projectInfo);
            FirePropertyChanged("MaxAllowedConnections");
        }

        private void ProgrammingViewModel_UpdateMonitoringModeEnabled(object sender, bool b)
        {
            // Lets another component set the monitoring flag directly, without calling the drive.
            MonitorActive = b;
        }
            #endregion // Private Methods

        #region Procedural Methods

        /// <summary>
        /// Searches the command.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        public void ProgrammingViewModel_SearchCommand(object sender, EventArgs e, string searchText, bool isMatchCase, bool isMatchWholeWord)
        {
            // Blank search text returns early, so previous results stay in place and the popup
            // stays open.
            if( searchText == null || searchText.Trim() == "" )
            {
                return;
            }

            var newResults = new List<SearchResult>();

            foreach (var page in Pages)
            {
                // Every comment shape and every block on every page is collected without
                // filtering; the view's filter selects the matches.
                var comments = ProgrammingScreen.GetDiagramForPage(page).Shapes.OfType<CommentShape>();//comment shape

                var blocks = page.GetAllBlocks();

                foreach (var c in comments)
                {//place in search results page
                    newResults.Add(new SearchResult(page, c.DataContext as CommentModel, PageType.Normal));

                }

                newResults.AddRange(blocks.Select(pageBlock => new SearchResult(page, pageBlock, PageType.Normal)));
            }

            // The filter is attached to a new default view for the list, so results are computed
            // when the view is enumerated and again whenever it is refreshed.
            SearchResultsView = CollectionViewSource.GetDefaultView(newResults);
            SearchResultsView.Filter = SearchResultsByQueryStringFilter;

            // Expands the console and selects its tab at index 2 so the new results are visible.
            ConsoleExpanded = true;
            ConsoleSelectedTabIndex = 2;

            ((PopupViewModel)sender)?.CloseCommand.Execute(null);
        }

        /// <summary>
        /// Updates the template block comments.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="templateBlock">The template block.</param>
        public void ProgrammingViewModel_UpdateTemplateBlockComments(object sender, TemplateBlock templateBlock)
        {
            // Template blocks with no pair group are never synced, because HasValue excludes null
            // groups; the source block is in its own group, so it is assigned its own comment.
            var allPairsTemplateBlocks = TemplateBlocks.Where(t => t.BlockPairGroupId.HasValue && t.BlockPairGroupId == templateBlock.BlockPairGroupId);

            foreach (var pairTemplateBlock in allPairsTemplateBlocks)
            {
                pairTemplateBlock.SyncedUserComment = templateBlock.SyncedUserComment;
            }
        }

        #endregion // Procedural Methods
    }
}
