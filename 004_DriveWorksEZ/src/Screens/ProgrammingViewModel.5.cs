/*
 * Sets up and tears down the programming screen's project environment and handles page,
 * subroutine-popup and snap-to-items actions. InitializeProjectEnvironment brings up the database,
 * parameter, drive-state and compilation engines in that order, then fills the tab and
 * template-block collections. AddTemplateBlocks builds one TemplateBlock per block, using
 * GetRelatedParameters to build each block's parameter list. CloseProjectEnvironment clears those
 * collections and deinitializes the engines. Page creation and renaming share one naming rule: an
 * empty name falls back to a localized page label plus the next page number, and the result goes
 * through ListManager.GetNextString with the existing page names.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using DmcLib.Logging;
using DmcLib.Threading;
using DriveWorksEZ.Base;
using DriveWorksEZ.Base.Data;
using DriveWorksEZ.Core;
using DriveWorksEZ.CustomControls;
using DriveWorksEZ.Models;
using DriveWorksEZ.Popups;
using DriveWorksEZ.UIHelperClasses;
using DriveWorksEZ.Utilities;
using Telerik.Windows.Diagrams.Core;

namespace DriveWorksEZ.Screens
{
    public partial class ProgrammingViewModel : ScreenViewModel
    {
        /// <summary>
        /// Returns true only after every step succeeds. If either engine Initialize call returns
        /// false, control falls through to the shared failure tail without throwing. Any exception
        /// is logged and also ends in that tail.
        /// </summary>
        private bool InitializeProjectEnvironment(string driveModel, string platform, bool newProject)
        {
            try
            {
                if (DatabaseEngine.Initialize(Directories.GetAppDriveModelsDirectoryPath(), driveModel, platform))
                {
                    var driveModelInfo = DatabaseEngine.GetDriveModelInfo();
                    if (ParameterEngine.Initialize(DatabaseEngine.GetDriveModelDirectory(), driveModelInfo?.ParameterDllName))
                    {
                        Dictionary<string, IParameter> statusParameters = new Dictionary<string, IParameter>();
                        // A status entry whose value parses as an integer is taken as a raw
                        // register number; for example, "120" gives a RegularParameter with
                        // RegisterNumber 120. Any other value is looked up as a parameter name. A
                        // duplicate key would make Add throw, which ends in the catch below.
                        foreach (KeyValuePair<string, string> pair in DatabaseEngine.GetStatusParameterNames())
                        {
                            int registerNumber = 0;
                            if (int.TryParse(pair.Value, out registerNumber))
                            {
                                statusParameters.Add(pair.Key, new RegularParameter { RegisterNumber = registerNumber });
                            }
                            else
                            {
                                statusParameters.Add(pair.Key, ParameterEngine.GetParameterInfo(pair.Value));
                            }
                        }
                        DriveStateEngine.Initialize(driveModelInfo, statusParameters);
                        DriveStateEngine.MonitoringModeEnabledChanged += ProgrammingViewModel_UpdateMonitoringModeEnabled;
                        MaxStandardConnections = driveModelInfo.MaxStdConnections;
                        MaxProConnections = driveModelInfo.MaxProConnections;
                        this.availableSubroutines = DatabaseEngine.GetSubroutinePorts().ToList();
                        var blocks = DatabaseEngine.GetBlocks();
                        var blockTabs = DatabaseEngine.GetBlockTabs();
                        var blockSubTabs = DatabaseEngine.GetBlockSubTabs();
                        // A new project takes the current primary user; an existing project uses
                        // the user id stored in its properties, which may be null.
                        var userId = newProject ? Session.UserInfo.PrimaryUser : Session.ProjectInfo?.Properties?.UserID;
                        var isProUser = StaticMethods.IsProUser(userId);
                        // Standard users never see blocks that require pro mode, so those blocks
                        // are left out of the compiler, the tabs and the template list alike.
                        if (!isProUser)
                        {
                            blocks = blocks.Where(b => !b.RequiresProMode);
                        }
                        // Only Subroutine and TemporaryRegister special connections are passed to
                        // the compiler.
                        CompilationEngine.Initialize(blocks, DatabaseEngine.GetSpecialConnections().Where(sc => sc.Type == SpecialConnectionType.Subroutine || sc.Type == SpecialConnectionType.TemporaryRegister), DatabaseEngine.GetConnectionParameterIds());
                        // Dispatcher.Invoke runs synchronously on the UI thread, so BlockTabs is
                        // filled before SelectedTab reads its first element. If BlockTabs ends up
                        // empty, First() throws and initialization fails.
                        Application.Current.Dispatcher.Invoke(delegate
                        {
                            this.subroutineTab = blockTabs.Where(bt => bt.TabType == (int)DriveWorksEZ.Base.TabType.Subroutine).LastOrDefault();
                            BlockSubTabs.AddRange(blockSubTabs.Where(bst => blocks.Any(b => b.BlockSubTabId == bst.Id)));
                            // A tab is kept only if some allowed block uses it, except the last
                            // subroutine-type tab, which is kept even with no blocks. OrderBy is
                            // stable, so the second sort makes TabType the primary key and OrderId
                            // the tie-breaker within each type.
                            BlockTabs.AddRange(blockTabs.Where(bt => blocks.Any(b => b.BlockTabId == bt.Id) || bt.Id == subroutineTab?.Id).OrderBy(bt => bt.OrderId).OrderBy(bt => bt.TabType));
                            BlockTabs.ForEach(bt => bt.SubTabs.AddRange(BlockSubTabs.Where(bst => bst.BlockTabId == bt.Id).OrderBy(bst => bst.OrderId)));
                        });
                        SelectedTab = BlockTabs.First();
                        SearchText = "";
                        AddTemplateBlocks(blocks.ToList());
                        if (Session.UserInfo.PrimaryUser != null)
                        {
                            // uint.Parse throws on a non-numeric user id, which sends
                            // initialization to the failure path.
                            DriveStateEngine.SetUserId(uint.Parse(Session.UserInfo.PrimaryUser));
                        }
                        DriveStateEngine.SetPublicProject(Session.ProjectInfo.Properties.IsPublicProject);
                        DriveStateEngine.SetSoftwareId(Session.ProjectInfo.Properties.SoftwareId ?? -1);

                        // Scan time is applied only when the drive model defines a SCANTIME status
                        // parameter. A new project starts from that parameter's default, and the
                        // stored value is narrowed to ushort for the drive-state engine.
                        if (statusParameters.ContainsKey("SCANTIME"))
                        {
                            if (newProject)
                            {
                                Session.ProjectInfo.Properties.ScanTime = statusParameters["SCANTIME"].DefaultValue;
                            }
                            DriveStateEngine.SetScanTime((ushort)Session.ProjectInfo.Properties.ScanTime);
                            // Standard users get only the scan-time connection limits marked as
                            // available in standard mode.
                            Session.ProjectInfo.Properties.ScanTimeConnectionLimits = DatabaseEngine.GetScanTimeConnectionLimits().Where(l => isProUser || l.AvailableInStandard);
                        }
                        // With no platform given, the project records the platform reported by the
                        // drive model.
                        if (platform == null)
                        {
                            Session.ProjectInfo.SelectedPlatform = driveModelInfo.DwezPlatform.ToString();
                        }
                        CommunicationSetupViewModel.LoadConnectionMethods();
                        Application.Current.Dispatcher.Invoke(delegate
                        {
                            try
                            {
                                TemplateBlocksView.Filter = TemplateBlocksByBlockTabsFilter;
                            }
                            catch (Exception ex)
                            {
                                EventLog.LogError("Failed to update template block view filter. Exception: {0}", ex);
                                // The exception is rethrown out of Dispatcher.Invoke, so the outer
                                // catch logs it again and the method returns false.
                                throw;
                            }
                        });
                        FirePropertyChanged(nameof(IsDriveEraseEnabled));
                        FirePropertyChanged(nameof(IsUploadEnabled));
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                EventLog.LogError("Exception occurred initializing project environment - {0}", ex);
            }
            // Raised on both paths so that bindings re-read these two flags.
            FirePropertyChanged(nameof(IsDriveEraseEnabled));
            FirePropertyChanged(nameof(IsUploadEnabled));
            return false;
        }

        /// <summary>
        /// Template blocks are built in parallel, but events are wired and TemplateBlocks is filled
        /// on the calling thread afterwards. GetRelatedParameters runs concurrently, once per
        /// block.
        /// </summary>
        private void AddTemplateBlocks(List<IBlock> blocks)
        {
            // A ConcurrentBag is used because Parallel.ForEach adds to it from several threads,
            // and it gives no ordering.
            var templateBlocks = new ConcurrentBag<TemplateBlock>();
            Parallel.ForEach(blocks, (block) =>
            {
                templateBlocks.Add(new TemplateBlock(block.Ports)
                {
                    BlockId = block.Id,
                    BlockOrder = block.BlockOrder,
                    BlockTabId = block.BlockTabId,
                    BlockSubTabId = block.BlockSubTabId,
                    DisplayName = block.DisplayName,
                    Description = block.Description,
                    DetailedDescription = block.DetailedDescription,
                    UseOnce = block.UseOnce,
                    Parameters = GetRelatedParameters(block),
                    GraphicTextLine1 = block.GraphicOneTextLineOne,
                    GraphicTextLine2 = block.GraphicOneTextLineTwo,
                    HexColor = block.HexColor,
                    Image = block.Image,
                    IsCommentSynced = block.IsCommentSynced,
                    BlockPairGroupId = block.BlockPairGroupId,
                    AnalogOutputParameterIdsAndValues = block.AnalogOutputParameterIdsAndValues,
                    AnalogOutputParameterIdsAndSelectValues = GetAnalogOutputParameterIdsAndSelectValues(block.AnalogOutputParameterIdsAndValues),
                    AnalogOutputSelectValues = GetAnalogOutputSelectValues(block.AnalogOutputParameterIdsAndValues),
                    AnalogOutputParameterRelationships = DatabaseEngine.GetAnalogOutputParameterRelationships(),
                    HelpFileLink = block.HelpFileLink,
                    SimulatedInputEnabled = block.SimulatedInputEnabled
                });
            });
            // Each lambda captures its own block so the handlers know which template raised the
            // event. Handlers are attached before the blocks become visible in TemplateBlocks.
            foreach (var block in templateBlocks)
            {
                block.SyncedCommentUpdated += (sender, e) => ProgrammingViewModel_UpdateTemplateBlockComments(this, block);
                block.CommentUpdated += (sender, e) => OnCommandExecuted(null);
                block.AnalogOutputSelectedValueChanged += (sender, e) => ProgrammingViewModel_UpdateAnalogOutputLinkages(this, e, block);
                block.SimulatedValueChanged += (sender, e) => ProgrammingViewModel_SimulatedValueChanged(this, e, block);
                block.ForceEnabledChanged += (sender, e) => ProgrammingViewModel_ForceEnabledChanged(this, e, block);
            }
            // The sort by BlockOrder restores a stable display order after the unordered parallel
            // build.
            templateBlocks.OrderBy(b => b.BlockOrder).ToList().ForEach(tb => TemplateBlocks.Add(tb));
            // The loop drains the bag so it holds no references once the blocks are in
            // TemplateBlocks.
            while (!templateBlocks.IsEmpty)
            {
                TemplateBlock templateBlock;
                templateBlocks.TryTake(out templateBlock);
            }
        }

        /// <summary>
        /// UI-facing collections and state are cleared first, then the four engines are
        /// deinitialized. Null-conditional calls let this run even if some collections were never
        /// created.
        /// </summary>
        private void CloseProjectEnvironment()
        {
            OutputConsole?.Clear();
            CompilationErrors?.Clear();
            SearchResults?.Clear();
            if (CommunicationSetupViewModel != null)
            {
                CommunicationSetupViewModel.ConnectionMethods = new SynchronizedObservableCollection<ConnectionMethodInfo>();
            }
            ConsoleExpanded = false;
            SelectedTab = null;
            TemplateBlocks.Clear();
            BlockTabs.Clear();
            BlockSubTabs.Clear();
            CompilationEngine.Deinitialize();
            ParameterEngine.Deinitialize();
            DatabaseEngine.Deinitialize();
            DriveStateEngine.Deinitialize(true);
        }

        private void SaveImageToFile(string fileName, Image image, ImageFormat imageFormat)
        {
            // FileMode.Create overwrites an existing file, and the using block closes the stream
            // even if Save throws.
            using (var fs = new FileStream(fileName, FileMode.Create))
            {
                image.Save(fs, imageFormat);
            }
        }

        void OpenSaveSubroutinePopup()
        {
            // The boolean tells the subscriber which popup to open: true here for save, false in
            // OpenImportSubroutinePopup for import.
            SubroutinePopup?.Invoke(this, true);
        }

        void OpenImportSubroutinePopup()
        {
            SubroutinePopup?.Invoke(this, false);
        }

        void ToggleSnapToItems()
        {
            // The new value is written to user settings and pushed to the diagram of every page,
            // so all open pages stay consistent.
            IsSnapToItemsEnabled = !IsSnapToItemsEnabled;
            Properties.Settings.Default.SnapToItemsEnabled = IsSnapToItemsEnabled;
            foreach (var page in Pages)
            {
                ProgrammingScreen.GetDiagramForPage(page).IsSnapToItemsEnabled = Properties.Settings.Default.SnapToItemsEnabled;
            }
        }

        /// <summary>
        /// The proposed name is the localized page label plus the next number computed over pages
        /// that are Page instances. The actual page is only created when the popup's save action
        /// runs AddPage with the user's text.
        /// </summary>
        void PromptUserForNewPageName()
        {
            int nextNumber = ListManager.GetNextNumber(Pages.Where(p => p is Page).Select(p => p.Number));
            string defaultStr = $"{CultureManager.GetLocalizedString("Info_Page")} {nextNumber}";

            RenamePopup?.Invoke(this, new RenamePopupEventArgs
            {
                PopupType = RenamePopupType.NewPage,
                Value = defaultStr,
                SaveAction = (o, v) =>
                {
                    AddPage(v);
                },
            });
        }

        /// <summary>
        /// The page id comes from ListManager.GetNextNumber over all page IDs, separately from the
        /// display number. The event handlers are attached before the page is added, and ChangePage
        /// then makes it the active page.
        /// </summary>
        private void AddPage(string name = null)
        {
            var names = Pages.Select(p => p.Name);
            int nextNumber = ListManager.GetNextNumber(Pages.Where(p => p is Page).Select(p => p.Number));
            // An empty or null name falls back to the default label. Either way the name goes
            // through GetNextString with the current names.
            string newPageName = ListManager.GetNextString(string.IsNullOrEmpty(name) ? $"{CultureManager.GetLocalizedString("Info_Page")} {nextNumber}" : name, names);
            var page = new Page(new BlocksGraphSource(this), nextNumber, ListManager.GetNextNumber(Pages.Select(p => p.ID)), newPageName)
            {
                // The page gets this method's naming rule as a delegate, so names validated on the
                // page match those chosen here.
                ValidatePageName = this.ValidatePageName,
            };
            page.BlockSelected += this.Page_BlockSelected;
            page.NumConnectionsChanged += this.Page_NumConnectionsChanged;
            Pages.Add(page);
            ChangePage(page.ID);
        }

        /// <summary>
        /// Applies the same default-and-GetNextString rule as AddPage without creating a page,
        /// returning the name that would be used.
        /// </summary>
        private string ValidatePageName(string name)
        {
            var names = Pages.Select(p => p.Name);
            int nextNumber = ListManager.GetNextNumber(Pages.Where(p => p is Page).Select(p => p.Number));
            return ListManager.GetNextString(string.IsNullOrEmpty(name) ? $"{CultureManager.GetLocalizedString("Info_Page")} {nextNumber}" : name, names);
        }

        private void RenamePage(object pageIdObj)
        {
            // Renaming is offered only for an int id and only while the active diagram is enabled.
            // If no page has that id, the popup opens with a null value and the ordinary page
            // type.
            if (pageIdObj is int && ActiveBlockDiagram.IsEnabled)
            {
                var pageId = (int)pageIdObj;
                var page = Pages.FirstOrDefault(p => p.ID == pageId);
                RenamePopup?.Invoke(this, new RenamePopupEventArgs
                {
                    CustomData = pageIdObj,
                    PopupType = page is SubroutinePage ? RenamePopupType.SubroutinePage : RenamePopupType.Page,
                    Value = page?.Name,
                    SaveAction = SetPageName,
                });
            }
        }

        private void SetPageName(object pageIdObj, string name)
        {
            if (pageIdObj is int pageId)
            {
                var page = Pages.FirstOrDefault(p => p.ID == pageId);
                // Nothing happens if the page is gone or the name is unchanged, so
                // MarkProjectChanged fires only on a real rename.
                if (page != null && page.Name != name)
                {
                    // The page's own current name is still in the list passed to GetNextString.
                    var names = Pages.Select(p => p.Name);
                    int nextNumber = ListManager.GetNextNumber(Pages.Where(p => p is Page).Select(p => p.Number));
                    string newPageName = ListManager.GetNextString(string.IsNullOrEmpty(name) ? $"{CultureManager.GetLocalizedString("Info_Page")} {nextNumber}" : name, names);
                    page.Name = newPageName;
                    MarkProjectChanged();
                }
            }
        }
        /// <summary>
        /// Builds one block's parameter list: a regular parameter for each id, tagged with details,
        /// hidden values, bit-register and analog-output flags. The regular parameters are sorted
        /// by ParameterOrderComparer and followed by bit parameters in block order.
        /// </summary>
        private SynchronizedObservableCollection<Parameter> GetRelatedParameters(IBlock block)
        {
            // The database parameter list is fetched on every call, so once per block during
            // AddTemplateBlocks.
            List<DatabaseParameterInfo> dbParams = new List<DatabaseParameterInfo>(DatabaseEngine.GetDatabaseParameters());
            List<RegularParameter> regularParams = new List<RegularParameter>(block.ParameterIds.Select(id => new RegularParameter(id)));
            foreach (RegularParameter regularParam in regularParams)
            {
                // Every database entry is checked, so if several share a name, the last match sets
                // the detailed description.
                foreach (DatabaseParameterInfo dbParam in dbParams)
                {
                    if (dbParam.ParameterName.Equals(regularParam.Name))
                    {
                        regularParam.DetailedDescription = dbParam.DescriptionDetails;
                    }
                }
            }


            foreach (var hiddenParameter in block.HiddenParameterIdsAndValues)
            {
                // Hidden entries with no matching parameter are ignored. A match gets its fixed
                // value as both the hidden value and the current value.
                var hiddenParam = regularParams.FirstOrDefault(p => p.Name == hiddenParameter.Key);
                if (hiddenParam != null)
                {
                    hiddenParam.IsHidden = true;
                    hiddenParam.HiddenSetValue = hiddenParameter.Value;
                    hiddenParam.CurrentValue = hiddenParameter.Value;
                }
            }

            List<BitParameter> bitParams = new List<BitParameter>();
            foreach (var bitParameter in block.BitParameters)
            {
                bitParams.Add(new BitParameter(bitParameter));
                // Every regular parameter on the same register as a bit parameter is flagged, so
                // one register with several bits is flagged once per bit.
                foreach (var regularParam in regularParams.Where(p => p.RegisterNumber == bitParameter.RegisterNumber))
                {
                    regularParam.HasBitParameters = true;
                }
            }


            foreach (var aoParameter in block.AnalogOutputParameterIdsAndValues)
            {
                // Only names present among the block's regular parameters are marked as
                // analog-output parameters; other keys are ignored.
                var aoParam = regularParams.FirstOrDefault(p => p.Name == aoParameter.Key);
                if (aoParam != null)
                {
                    aoParam.IsAnalogOutputParameter = true;
                }
            }


            var parameters = new SynchronizedObservableCollection<Parameter>();
            regularParams.Sort(new ParameterOrderComparer());
            parameters.AddRange(regularParams);
            parameters.AddRange(bitParams);
            return parameters;
        }
    }
}
