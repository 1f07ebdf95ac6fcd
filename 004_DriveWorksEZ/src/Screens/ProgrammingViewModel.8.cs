/*
 * Rebuilds programming pages from a program read back from the connected drive, and turns
 * compilation errors into messages for display. The public entry method reads connection-parameter
 * registers into connectors and opens a fresh project. It has CompilationEngine turn the
 * connectors into groups of blocks and links. For each group it picks or adds a page, builds block
 * and link models, and puts the blocks on that page's graph through the UI dispatcher. It also
 * refreshes the related parameter values from the drive. Links are added in a later pass, queued
 * at background dispatcher priority, once every page already holds its blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using DmcLib.Logging;
using DmcLib.Threading;
using DriveWorksEZ.Base;
using DriveWorksEZ.Base.Data;
using DriveWorksEZ.Base.Enums;
using DriveWorksEZ.Core;
using DriveWorksEZ.CustomControls;
using DriveWorksEZ.Enums;
using DriveWorksEZ.Models;
using DriveWorksEZ.Popups;
using DriveWorksEZ.UIHelperClasses;
using DriveWorksEZ.Utilities;
using Telerik.Windows.Controls.Diagrams.Extensions.ViewModels;
using DriveWorksEZ.Utilities.LegacyFileFormat;
using System.ComponentModel.Composition;

namespace DriveWorksEZ.Screens
{
    public partial class ProgrammingViewModel : ScreenViewModel
    {
        #region Methods

        /// <summary>
        /// Needs at least one uploaded connector and no open project; otherwise it notifies or
        /// shows a message and returns. On an empty connector list or a failed program it also
        /// closes the project.
        /// </summary>
        public void Decompile(string directory, string fileName)
        {
            // Progress is reset and the busy flag is set before any drive reads, so a failed or
            // early return still leaves the flag set.
            ResetUploadProgress();
            IsDecompiling = true;
            var connectors = GetUploadedConnectors();

            // The list is empty when the first connection register reads zero, because
            // GetUploadedConnectors stops at the first zero.
            if (!connectors.Any())
            {
                Notify(NotificationPopupType.DecompileFailedNoConnectors);
                CloseProject();
                return;
            }

            // Builds the new project from the directory and file name, plus the drive series and
            // platform chosen in communication setup.
            if (!Session.IsProjectOpen)
            {
                var info = new ProjectInfo
                {
                    Name = ListManager.GetNewProjectName(directory, fileName),
                    Directory = directory,
                    DriveModel = CommunicationSetupViewModel.DriveSeries,
                    SelectedPlatform = CommunicationSetupViewModel.Platform,
                    Properties = new ProjectProperties()
                };

                // If the software id can't be read, the failure is only logged and the project is
                // still created without it.
                try
                {
                    info.Properties.SoftwareId = DriveStateEngine.GetSoftwareId();
                }
                catch (Exception e)
                {
                    EventLog.LogError("Could not get software id from drive: " + e);
                }

                CreateNewProject(info);
            }
            else
            {
                MessageBox.Show("Project must be closed");
                return;
            }

            // The subroutines known to this view model are passed in, so subroutine calls in the
            // connectors can be matched to them.
            var program = CompilationEngine.Decompile(connectors, availableSubroutines);

            if (program != null && !program.Errors.Any())
            {
                List<PageData> pageDataList = new List<PageData>();
                foreach (var group in program.Groups)
                {
                    // The first group always gets a new page. The first non-subroutine group, when
                    // it isn't first, switches back to the first non-subroutine page instead.
                    // Later non-subroutine groups each add a page, and later subroutine groups add
                    // none here. For groups [Main, Sub, Main2]: Main adds a page, Sub adds
                    // nothing, Main2 adds a page.
                    if (program.Groups.First() != group)
                    {
                        if (program.Groups.First(g => !g.IsSubroutineGroup) != group)
                        {
                            if (!group.IsSubroutineGroup)
                            {
                                AddPage();
                            }
                        }
                        else
                        {
                            ChangePage(Pages.First(p => !(p is SubroutinePage)).ID);
                        }
                    }
                    else
                    {
                        AddPage();
                    }

                    // Declared outside the block loop, so the value found for one block stays
                    // visible while later blocks of the group are handled.
                    SubroutinePortInfo routinePort = null;

                    List<BlockModel> blockModels = new List<BlockModel>();

                    //Sorting blocks by number to make sure that output blocks are the last ones to be processed.
                    foreach (var block in group.Blocks.Where(b => b.Id <= 0).OrderBy(b => b.Number))
                    {
                        // Blocks with an Id of zero or less stand for subroutines; the port is
                        // looked up by Id among the available subroutines.
                        TemplateBlock templateBlock = null;
                        routinePort = availableSubroutines.FirstOrDefault(s => s.Id == block.Id);

                        if (group.IsSubroutineGroup)
                        {
                            // In a subroutine group every such block creates a new subroutine,
                            // replacing the looked-up port. The template becomes that subroutine
                            // page's output block, and the first block already on its graph takes
                            // the uploaded number.
                            routinePort = AddSubroutine(-1);
                            templateBlock = (ActivePage as SubroutinePage)?.OutputBlock;
                            var blockModel = ActivePage.GraphSource.Items.OfType<BlockModel>().ToList()
                                .FirstOrDefault();
                            if(blockModel != null) blockModel.Number = block.Number;

                            foreach (var link in group.Links)
                            {
                                // A target port id of 0 is redirected to the first port of the
                                // output block.
                                if (link.TargetPortId == 0)
                                {
                                    link.TargetPortId = templateBlock.Ports.FirstOrDefault().Id;
                                }
                            }
                        }

                        //If this is not an output group, find the link result from the routine port that is added from above.
                        if (!group.IsSubroutineGroup)
                        {
                            // Outside subroutine groups the template is the one whose BlockId
                            // matches the found subroutine's Id, and links with source port 0 are
                            // pointed at its first port.
                            templateBlock = TemplateBlocks.FirstOrDefault(tb => tb.BlockId == routinePort?.Id);
                            
                            foreach (var link in group.Links)
                            {
                                if (link.SourcePortId == 0)
                                {
                                    link.SourcePortId = templateBlock.Ports.FirstOrDefault().Id;
                                }
                            }
                        }

                        // Ensure a block model is not already created for the template block.
                        if (!blockModels.Any(b => b.TemplateBlock.BlockId == templateBlock?.BlockId))
                        {
                            // At most one model per template block is created in this loop for a
                            // group.
                            BlockModel blockModel = new BlockModel(templateBlock) { Number = block.Number };
                            blockModels.Add(blockModel);
                        }
                    }

                    //Sorting blocks by number to make sure that output blocks are the last ones to be processed.
        
                    foreach (var block in group.Blocks.Where(b => b.Id > 0).OrderBy(b => b.Number))
                    {
                        // Regular blocks are matched by Id. If none matches, LegacyFileManager
                        // maps the Id to a current block id and the lookup is repeated.
                        var templateBlock = TemplateBlocks.FirstOrDefault(tb => tb.BlockId == block.Id);

                        if (templateBlock == null)
                        {
                            var templateBlockId =
                                LegacyFileManager.SearchForBlock(
                                    block.Id); //If no template block was found, try finding it from legacy block index
                            templateBlock = TemplateBlocks.FirstOrDefault(tb => tb.BlockId == templateBlockId);
                        }

                        // Unlike the subroutine loop, regular blocks are added without a duplicate
                        // check, so two uploaded blocks with the same Id give two models.
                        BlockModel blockModel = new BlockModel(templateBlock) {Number = block.Number};
                        blockModels.Add(blockModel);
                    }

                    // Link models are built only from the group's uploaded subgroups.
                    List<BlockLinkModel> blockLinks = new List<BlockLinkModel>();

                    //Taking the subroutines links and connecting them to the proper blockmodels
                    foreach (var subgroup in group.UploadedSubGroups)
                    {
                        foreach (var link in subgroup.Links)
                        {
                            // Ends are matched by block number. A target number with no model
                            // falls back to the first block already on the active page.
                            BlockModel result = blockModels.FirstOrDefault(b => b.Number == link.SourceBlockNumber);
                            BlockModel to = blockModels.FirstOrDefault(b => b.Number == link.TargetBlockNumber) ??
                                            ActivePage.GetAllBlocks().FirstOrDefault();

                            // A port id of 0 means the template's first port, so a link with ports
                            // 0 and 3 gets the source's first port id and target port 3.
                            int sourcePortId = link.SourcePortId == 0
                                ? result.TemplateBlock.Ports.FirstOrDefault().Id
                                : link.SourcePortId;
                            int targetPortId = link.TargetPortId == 0
                                ? to.TemplateBlock.Ports.FirstOrDefault().Id
                                : link.TargetPortId;

                            // A negative target port on a subroutine page marks the routine's
                            // result, so the page's output type is taken from the source block's
                            // first output port.
                            if (link.TargetPortId < 0 && ActivePage is SubroutinePage)
                            {
                                SubroutinePage page = ActivePage as SubroutinePage;
                                var type = result.TemplateBlock.OutputPorts.FirstOrDefault().Type;
                                page.OutputType = type;
                            }

                            blockLinks.Add(new BlockLinkModel(result, to, sourcePortId,
                                targetPortId));
                        }
                    }

                    // Graph changes run synchronously on the UI thread. Existing numbers are
                    // honoured only while nodes are added, so the graph keeps the uploaded numbers
                    // instead of renumbering. Clear removes whatever AddPage or AddSubroutine had
                    // already placed.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        ActivePage.GraphSource.UseExistingBlockNumbers = true;
                        ActivePage.GraphSource.Clear();
                        foreach (var blockModel in blockModels.OrderBy(b => b.Number))
                        {
                            ActivePage.GraphSource.AddNode(blockModel);
                        }

                        ActivePage.GraphSource.UseExistingBlockNumbers = false;
                        pageDataList.Add(new PageData(ActivePage, blockLinks));
                    });

                    // Collects the parameters of every block on the page, keeping the first one
                    // for each name.
                    IEnumerable<Parameter> uploadedParameters = ActivePage.GetAllBlocks()
                        .Select(blockGroup => blockGroup.TemplateBlock)
                        .ToList()
                        .SelectMany(tb => tb.Parameters)
                        .ToList()
                        .GroupBy(p => p.Name)
                        .Select(s => s.First());

                    IEnumerable<ParameterInfo> uploadedRegularParameters =
                        uploadedParameters
                        .OfType<RegularParameter>()
                        .Select(s => ParameterEngine.GetParameterInfo(s.Name));
                    IEnumerable<BitParameter> uploadedBitParameters =
                        uploadedParameters.OfType<BitParameter>();

                    // The related regular parameters are registered first and then read from the
                    // drive, so the current base values used below come from the drive.
                    DriveStateEngine.SetRelatedParameters(uploadedRegularParameters);
                    DriveStateEngine.UploadRelatedParameters();

                    foreach (BitParameter bitParameter in uploadedBitParameters)
                    {
                        // The chosen selection is the one whose value equals the mask applied to
                        // the base value. For example, mask 0x0C and base 0x0D give 0x0C. If no
                        // selection matches, the selected value becomes null.
                        int currentBaseValue = ParameterEngine.GetParameterInfo(bitParameter.BaseParameterName).CurrentValue;

                        IBitParameterSelection selectedValue = bitParameter.Selections.FirstOrDefault(s => s.BitSelectionValue == (bitParameter.BitMaskValue & currentBaseValue));
                        bitParameter.SelectedValue = selectedValue;
                    }
                }

                // Each parallel iteration only queues work on the dispatcher. The links are
                // actually added later on the UI thread, and the order in which pages are queued
                // can vary.
                Parallel.ForEach(pageDataList, pageData =>
                {
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                    {
                        try
                        {
                            // Links are added by ascending target number, then source number.
                            foreach (BlockLinkModel link in pageData.BlockLinks.OrderBy(b => b.Target.Number)
                                .ThenBy(b => b.Source.Number))
                            {
                                pageData.Page.GraphSource.AddLink(link);
                            }

                            pageData.Page.Decompiled = true;

                            // Each page is marked and laid out only after its links are in place;
                            // IsNewProject is set again for every page.
                            UpdateLayout(pageData.Page, ProgrammingScreen.GetDiagramForPage(pageData.Page), false);
                            IsNewProject = true;
                        }
                        catch (Exception e)
                        {
                            // The error is logged and then rethrown on the dispatcher thread.
                            EventLog.LogError("Error occured while adding links to page during upload. Exception: {0}", e);
                            throw;
                        }
                    }));
                });
            }
            else
            {
                Notify(NotificationPopupType.DecompileFailed);
                CloseProject();
            }
        }

        /// <summary>
        /// Depth-first walk backwards from a target block: the block is appended, then the links
        /// feeding its number, then the same walk for each link's source.
        /// </summary>
        private void ReorderBlocksAndLinks(List<BlockModel> newBlockList, List<BlockLinkModel> newBlockLinks, List<BlockLinkModel> blockLinksToReorder, BlockModel target, int number)
        {
            newBlockList.Add(target);
            var reorderOrderedList = blockLinksToReorder.Where(bl => bl.Target.Number == number).ToList();

            //Orders the blocks in descending order of where to input on the parent block.
            //This is to ensure that in routine output blocks, the first input is to the A register
            if (reorderOrderedList.Count() > 1)
            {
                // With several inputs, the highest target port id goes first; inputs on ports 2
                // and 1 are emitted as port 2, then port 1.
                reorderOrderedList = reorderOrderedList.OrderByDescending(b => b.TargetPort.Id).ToList();
            }
            newBlockLinks.AddRange(reorderOrderedList.ToList());
            foreach (var link in reorderOrderedList)
            {
                ReorderBlocksAndLinks(newBlockList, newBlockLinks, blockLinksToReorder, link.Source, link.Source.Number);
            }
        }

        /// <summary>
        /// Reads each connection parameter's register in database order, giving each a 1-based
        /// position. It stops at the first zero value, so register values 5, 7, 0, 9 give two
        /// connectors, at positions 1 and 2.
        /// </summary>
        private List<UploadedConnector> GetUploadedConnectors()
        {
            IEnumerable<string> connectorIds = DatabaseEngine.GetConnectionParameterIds();
            List<UploadedConnector> result = new List<UploadedConnector>();
            int count = 0;
            foreach (var connectorId in connectorIds)
            {
                count++;
                var info = ParameterEngine.GetParameterInfo(connectorId);
                ushort val = 0;
                CommunicationEngine.GetRegisterValue(info.RegisterNumber, true, out val, false);
                if (val == 0)
                    break;
                result.Add(new UploadedConnector(info.Name, count, val));
            }

            return result;
        }

        /// <summary>
        /// Only three error types have a message; any other type returns an empty string.
        /// </summary>
        private String GetCompliationErrorMessage(CompilationErrorType compilationErrorType)
        {
            switch (compilationErrorType)
            {
                case CompilationErrorType.NotEnoughRoom:
                    return CultureManager.GetLocalizedString("Compile_ExceededMaximumMemory");
                case CompilationErrorType.CouldNotRectifyDuplicates:
                    return CultureManager.GetLocalizedString("Compile_TemporaryRegistersFull");
                case CompilationErrorType.NotEnoughParameters:
                    return CultureManager.GetLocalizedString("Compile_InsufficientConnectionParameters");
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// A subroutine counts as used when any non-subroutine page has a block whose template is
        /// this subroutine's block object. Use inside other subroutine pages is not counted.
        /// </summary>
        private bool IsSubroutineInUse(SubroutinePage subroutinePage)
        {
            var subroutineTemplate = subroutinePage.SubroutineBlock;

            foreach (PageBase page in Pages)
            {
                if (!(page is SubroutinePage))
                {
                    if (page.GraphSource.InternalItems.OfType<BlockModel>()
                            .Any(b => b.TemplateBlock == subroutineTemplate))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Each error is tied to the page whose ID equals its page number and to the block with its
        /// number there. If either is not found, the error is added without a location.
        /// </summary>
        private void AddCompilationErrors(IEnumerable<CompilationError> compilationErrors)
        {
            foreach (var error in compilationErrors)
            {
                var page = Pages.FirstOrDefault(p => p.ID == error.PageNumber);
                var block = page?.GraphSource.InternalItems.OfType<BlockModel>()
                    .FirstOrDefault(b => b.Number == error.BlockNumber);
                if (block != null)
                {
                    CompilationErrors.Add(new ErrorResult(page, block, GetErrorMessage(error.ErrorMessageType, error.ErrorData)));
                }
                else
                {
                    CompilationErrors.Add(new ErrorResult(GetErrorMessage(error.ErrorMessageType, error.ErrorData)));
                }
            }
        }

        /// <summary>
        /// The error data fills the placeholder of the localized template. Types not listed return
        /// an empty string.
        /// </summary>
        private string GetErrorMessage(CompilationErrorType errorMessageType, string errorData)
        {
            switch (errorMessageType)
            {
                case CompilationErrorType.DuplicateDeck4Block:
                    return string.Format(CultureManager.GetLocalizedString("ConsoleMessageBody_DuplicateBlock"), errorData);
                case CompilationErrorType.UnconnectedOperationBlock:
                    return string.Format(CultureManager.GetLocalizedString("ConsoleMessageBody_MissingConnection"), errorData);
                case CompilationErrorType.NoOperationBlocks:
                    return string.Format(CultureManager.GetLocalizedString("ConsoleMessageBody_EmptyProject"), errorData);
                default:
                    return string.Empty;
            }
        }

        #endregion Methods
    }
}
