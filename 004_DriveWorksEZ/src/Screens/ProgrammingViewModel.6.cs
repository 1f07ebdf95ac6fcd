/*
 * Handles subroutine pages, switching and deleting pages, jumping to find results, refreshing
 * parameters and setting simulated values on the programming screen's view model. Adding a
 * subroutine takes a free port from availableSubroutines, builds a SubroutinePage with its output
 * block and a paste block, and adds a template block to TemplateBlocks. Deleting a subroutine page
 * removes that template, every block and link built from it on all pages, and the matching
 * commands in the active diagram's undo and redo stacks. Most methods read and change the shared
 * Pages, TemplateBlocks, ActivePage and ActiveBlockDiagram.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Threading;
using DmcLib.Logging;
using System.ComponentModel.Composition;
using DriveWorksEZ.Base;
using DriveWorksEZ.Base.Data;
using DriveWorksEZ.CustomControls;
using DriveWorksEZ.Models;
using DriveWorksEZ.Core;
using DriveWorksEZ.Strings;
using DriveWorksEZ.UIHelperClasses;
using DriveWorksEZ.UIHelperClasses.SearchAndReplace;
using DriveWorksEZ.Utilities;
using Telerik.Windows.Controls.Diagrams.Extensions.ViewModels;
using Telerik.Windows.Diagrams.Core;

namespace DriveWorksEZ.Screens
{
    public partial class ProgrammingViewModel : ScreenViewModel
    {
      #region Subroutine Management

        /// <summary>
        /// Takes the number ListManager.GetNextNumber gives for the existing subroutine page
        /// numbers and lets the user name the subroutine only if availableSubroutines has a port
        /// with that number.
        /// </summary>
        private void PromptUserForNewSubroutineName()
        {
            int subroutineNumber = ListManager.GetNextNumber(Pages.Where(p => p is SubroutinePage).Select(p => p.Number));
            // A number with no matching port means no port is free, so the popup is shown and no
            // rename dialog opens.
            if (availableSubroutines.All(s => s.Number != subroutineNumber))
            {
                //no remaining subroutine numbers. Notify user via popup.
                Notify(NotificationPopupType.SubroutinePortsMaxed);
                return;
            }

            // The popup is raised only when a handler is subscribed. The number goes in as
            // CustomData and comes back as o in SaveAction, so the page is built with the number
            // checked here and the name the user confirmed. For number 3 the suggested name is
            // "SUB3".
            RenamePopup?.Invoke(this, new RenamePopupEventArgs
            {
                PopupType = RenamePopupType.Subroutine,
                Value = String.Format("SUB{0}", subroutineNumber),
                CustomData = subroutineNumber,
                SaveAction = (o, v) =>
                {
                    AddSubroutine((int)o, v);
                }
            });
        }

        /// <summary>
        /// Builds a subroutine page and returns its port, or null when no port matches the number.
        /// The -1 default means the number is chosen here. A null name means the name is chosen
        /// here.
        /// </summary>
        private SubroutinePortInfo AddSubroutine(int subroutineNumber = -1, string name = null)
        {
            var subroutinePages = Pages.Where(p => p is SubroutinePage).ToList();

            // Any negative number is replaced by the next number over the existing subroutine
            // pages, the same way the prompt gets it.
            if (subroutineNumber < 0)
            {
                subroutineNumber = ListManager.GetNextNumber(subroutinePages.Select(p => p.Number));
            }

            var existingSubroutineNames = subroutinePages.Select(p => p.Name);
            // The requested name, or SUB plus the number when the name is null or empty, is passed
            // with the existing subroutine page names to ListManager.GetNextString, and its result
            // is the name used.
            var subroutineName = ListManager.GetNextString(!string.IsNullOrEmpty(name) ? name : string.Format("SUB{0}", subroutineNumber), existingSubroutineNames);

            // The port lookup runs after the name is chosen but before anything is created. When
            // it fails, nothing is added to Pages or TemplateBlocks.
            var subroutinePort = availableSubroutines.FirstOrDefault(s => s.Number == subroutineNumber);
            if (subroutinePort == null)
            {
                //no remaining subroutine numbers. Notify user via popup.
                Notify(NotificationPopupType.SubroutinePortsMaxed);
                return null;
            }

            // The page ID is the next number over the IDs of all pages, not only subroutine pages,
            // so the ID and the subroutine number are separate values.
            SubroutinePage newSubroutinePage = new SubroutinePage(new BlocksGraphSource(this), subroutineNumber, ListManager.GetNextNumber(Pages.Select(p => p.ID)), subroutineName)
            {
                ValidatePageName = ValidatePageName
            };
            // These handlers pass block selection, connection count and output type changes from
            // the new page to this view model.
            newSubroutinePage.BlockSelected += Page_BlockSelected;
            newSubroutinePage.NumConnectionsChanged += Page_NumConnectionsChanged;
            newSubroutinePage.OutputTypeChanged += SubroutinePageOnOutputTypeChanged;
            var subroutineBlock = newSubroutinePage.CreateOutputBlock(subroutinePort, subroutineTab);

            // The page must be in Pages before ChangePage runs, because ChangePage looks the ID up
            // there and does nothing if it is not found.
            Pages.Add(newSubroutinePage);
            
            ChangePage(newSubroutinePage.ID);

            //create the paste block
            var block = newSubroutinePage.GraphSource.CreateBlockFromTemplate(subroutineBlock, new Point(400, 100));
            // The paste block is a copy of the output block made by CreateBlockFromTemplate,
            // placed at (400, 100) on the new page.
            newSubroutinePage.GraphSource.AddNode(block);

            //create the template block
            var templateBlock = newSubroutinePage.CreateTemplateBlock(subroutinePort, subroutineTab);
            // The template block is kept in TemplateBlocks, which UpdateBitParameters also reads.
            TemplateBlocks.Add(templateBlock);

            return subroutinePort;
        }

        /// <summary>
        /// If an output block changes, delete all the internal connections to this block on other pages.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="outputPort"></param>
        private void SubroutinePageOnOutputTypeChanged(object sender, IPort outputPort)
        {
            // Only pages of type Page are searched. The links are copied with ToList before
            // removal so InternalLinks is not changed while it is being enumerated.
            foreach (var page in Pages)
            {
                if (page is Page)
                    page.GraphSource.InternalLinks.Where(link => link.SourcePort == outputPort)
                        .ToList()
                        .ForEach(c => page.GraphSource.RemoveLink(c));
            }
        }

    #endregion

      #region Page Management

        /// <summary>
        /// Takes an object so it can be called with a command argument. A non-int value or an
        /// unknown ID leaves ActivePage unchanged.
        /// </summary>
        private void ChangePage(object obj)
        {
            if (obj is int)
            {
                int pageID = (int)obj;
                PageBase page = Pages.FirstOrDefault(p => p.ID == pageID);
                if (page != null)
                {
                    ActivePage = page;
                }
            }
        }

        /// <summary>
        /// Deletes only when the active diagram exists and is enabled, unless forceDelete is set. A
        /// non-int value or an unknown ID does nothing.
        /// </summary>
        private void DeletePage(object obj, bool forceDelete = false)
        {
            if (obj is int)
            {
                if ((ActiveBlockDiagram != null && ActiveBlockDiagram.IsEnabled) || forceDelete)
                {
                    int pageID = (int)obj;
                    PageBase page = Pages.FirstOrDefault(p => p.ID == pageID);
                    if (page != null)
                    {
                        // For a subroutine page, its block leaves TemplateBlocks and is then
                        // removed from every page and from the undo and redo stacks, so no
                        // leftover block or command refers to it.
                        if (page is SubroutinePage)
                        {
                            //delete the paste block from other pages and delete action from the undo/redo stack
                            var targetBlock = ((SubroutinePage)page).SubroutineBlock;
                            TemplateBlocks.Remove(targetBlock);
                            RemoveSubroutineBlockFromPages(targetBlock);
                        }                      

                        page.BlockSelected -= Page_BlockSelected;
                        page.NumConnectionsChanged -= Page_NumConnectionsChanged;
                        

                        // Pages.Count is read before the page is removed. If the deleted page is
                        // the only page, ActivePage becomes null. Otherwise it becomes the first
                        // other page.
                        if (ActivePage == page)
                        {
                            ActivePage = Pages.Count > 1 ? Pages.First(p => p != page) : null;
                        }

                        Pages.Remove(page);
                        // Runs after the removal so the new count does not include the deleted
                        // page.
                        UpdateConnectionCount();
                    }
                }
            }
        }

      #endregion

        #region Subroutine Management

        /// <summary>
        /// The blocks and links are removed on every page first. Then the commands that refer to
        /// the block are removed from the undo and redo stacks.
        /// </summary>
        private void RemoveSubroutineBlockFromPages(SubroutineTemplateBlock subroutineTemplateBlock)
        {
            foreach (var p in Pages)
            {
                var graphSource = p.GraphSource;
                RemoveBlocksAndLinksFromPage(subroutineTemplateBlock, graphSource);
            }

            RemoveBlockFromUndoRedoStack(subroutineTemplateBlock);
        }

        /// <summary>
        /// Only the active diagram's undo service is cleaned. When there is no active diagram, no
        /// commands are removed.
        /// </summary>
        private void RemoveBlockFromUndoRedoStack(SubroutineTemplateBlock correspondingTemplateBlock)
        {
            if (ActiveBlockDiagram == null)
            {
                return;
            }
            IUndoRedoService undoRedoService = ActiveBlockDiagram.UndoRedoService;
            // Matches from both stacks are collected first and removed afterwards, so neither
            // stack changes while it is being enumerated.
            var commandsToRemove = new List<ICommand>();

            foreach (var undoCommand in ActiveBlockDiagram.UndoRedoService.UndoStack)
            {
                if (ShouldRemoveCommandFromStack(undoCommand, correspondingTemplateBlock))
                {
                    commandsToRemove.Add(undoCommand);
                }
            }

            foreach (var undoCommand in ActiveBlockDiagram.UndoRedoService.RedoStack)
            {
                if (ShouldRemoveCommandFromStack(undoCommand, correspondingTemplateBlock))
                {
                    commandsToRemove.Add(undoCommand);
                }
            }

            commandsToRemove.ForEach(c => undoRedoService.RemoveCommand(c));
        }

        /// <summary>
        /// Only block, connection and delete commands can match. Every other command type returns
        /// false and stays on its stack.
        /// </summary>
        private bool ShouldRemoveCommandFromStack(ICommand undoCommand, SubroutineTemplateBlock correspondingTemplateBlock)
        {
            if (undoCommand is StackBlockCommand)
            {
                if ((undoCommand as StackBlockCommand).TargetBlock == correspondingTemplateBlock)
                {
                    return true;
                }
            }
            else if (undoCommand is StackConnectionCommand)
            {
                StackConnectionCommand command = undoCommand as StackConnectionCommand;
                // A connection command matches when the block at either end of its link was made
                // from the template.
                if (command.TargetLink.Target.TemplateBlock == correspondingTemplateBlock || command.TargetLink.Source.TemplateBlock == correspondingTemplateBlock)
                {
                    return true;
                }
            }
            else if (undoCommand is StackDeleteCommand)
            {
                StackDeleteCommand command = undoCommand as StackDeleteCommand;
                // A delete command matches if any deleted node is a block made from the template,
                // or if any deleted link has such a block at either end.
                foreach (var node in command.Nodes)
                {
                    if (node is BlockModel && (node as BlockModel).TemplateBlock == correspondingTemplateBlock)
                    {
                        return true;
                    }
                }

                foreach (var link in command.Links)
                {
                    if (link.Target.TemplateBlock == correspondingTemplateBlock || link.Source.TemplateBlock == correspondingTemplateBlock)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Finds every block on the graph made from the given subroutine template, together with
        /// the links attached to it, and removes them.
        /// </summary>
        private void RemoveBlocksAndLinksFromPage(SubroutineTemplateBlock correspondingTemplateBlock, BlocksGraphSource graphSource)
        {
            var itemsToRemove = new List<NodeViewModelBase>();
            var linksToRemove = new List<BlockLinkModel>();

            foreach (var item in graphSource.Items)
            {
                var blockModel = item as BlockModel;

                // Items that are not BlockModel, or whose template is not a
                // SubroutineTemplateBlock, become null here and are skipped.
                var tb = blockModel?.TemplateBlock as SubroutineTemplateBlock;
                if (tb != null && tb == correspondingTemplateBlock)
                {
                    // A link between two matching blocks is added once for each block, so it can
                    // appear twice in linksToRemove.
                    linksToRemove.AddRange(GetSubroutineAssociatedLinks(blockModel, graphSource.Links));
                    itemsToRemove.Add(item as NodeViewModelBase);
                }
            }

            // Links are removed before their blocks. Both lists are filled before any removal, so
            // Items is not changed while it is being enumerated.
            linksToRemove.ForEach(l => graphSource.RemoveLink(l));
            itemsToRemove.ForEach(i => graphSource.RemoveItem(i));
        }

        /// <summary>
        /// Non-BlockLinkModel links are ignored. A link is kept if the block is its source or its
        /// target.
        /// </summary>
        private IEnumerable<BlockLinkModel> GetSubroutineAssociatedLinks(BlockModel blockModel, IEnumerable<ILink> links)
        {
            var result = new List<BlockLinkModel>();
            foreach (var link in links)
            {
                var pageLink = link as BlockLinkModel;
                if (pageLink != null)
                {
                    if (pageLink.Source == blockModel || pageLink.Target == blockModel)
                    {
                        result.Add(pageLink);
                    }
                }
            }

            return result;
        }

    #endregion

    #region Button Management

        /// <summary>
        /// Each toggle flips one panel flag. The command argument is not used.
        /// </summary>
        private void ToggleBlockProperties(object obj)
        {
            BlockPropertiesExpanded = !BlockPropertiesExpanded;
        }

        private void ToggleConsole(object obj)
        {
            ConsoleExpanded = !ConsoleExpanded;
        }

        private void ToggleHeader(object obj)
        {
            HeaderExpanded = !HeaderExpanded;
        }

    #endregion

        #region Find & Replace

        /// <summary>
        /// Does nothing unless the argument is a NavigableResult with both a block and a page.
        /// Selects the block on its page, then makes that page active.
        /// </summary>
        private void NavigableResultClicked(object obj)
        {
            var result = obj as NavigableResult;
            if (result != null && result.Block != null && result.Page != null)
            {
                if (result.Block is BlockModel)
                {
                    result.Page.SelectedBlock = (BlockModel)result.Block;
                }

                ActivePage = result.Page;

                // Scrolling is queued at Loaded priority instead of run now. ActiveBlockDiagram is
                // read when the queued action runs, after the page change has been handled.
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
                {
                    try
                    {
                        ActiveBlockDiagram.BringIntoView(result.Block, ActiveBlockDiagram.Zoom, true);
                        ActiveBlockDiagram.SelectedItem = result.Block;
                    }
                    catch (Exception e)
                    {
                        // The error is logged and then rethrown, so the exception still reaches
                        // the dispatcher.
                        EventLog.LogError("Error occured in NavigableResultClicked. Exception: {0}", e.ToString());
                        throw;
                    }
                }));
            }
        }

    #endregion

      #region Parameters

        /// <summary>
        /// Sets each bit parameter's selection from the current value of its base parameter. If the
        /// base value is 45 (binary 101101) and BitMaskValue is 12 (binary 001100), then 45 &amp;
        /// 12 = 12, and the selection whose BitSelectionValue is 12 is chosen.
        /// </summary>
        private void UpdateBitParameters()
        {
            var bitParameters = TemplateBlocks.SelectMany(tb => tb.Parameters).OfType<BitParameter>().ToList();
            var currentParameterValueDictionary = new Dictionary<string, int>();
            var bitParameterValueDictionary = new Dictionary<int, int>();

            //get the actual current value of all parameters (dictionary)
            foreach (var baseParameterName in bitParameters.Select(bp => bp.BaseParameterName).Distinct())
            {
                var parameterInfo = ParameterEngine.GetParameterInfo(baseParameterName);
                // Add cannot throw a duplicate-key error because the names are made distinct
                // first. The engine is asked once per base parameter, however many bit parameters
                // share it.
                currentParameterValueDictionary.Add(baseParameterName, parameterInfo.CurrentValue);
            }

            foreach (var bitParameter in bitParameters)
            {
                // Bit parameters with the same Id in other template blocks reuse the selection Id
                // found first, without masking again.
                if (bitParameterValueDictionary.ContainsKey(bitParameter.Id))
                {
                    // update the bit parameter selection
                    bitParameter.SelectedValue = bitParameter.Selections.FirstOrDefault(s => s.Id == bitParameterValueDictionary[bitParameter.Id]);
                    SetParameterValue(bitParameter);
                    continue;
                }

                var selectedValue = bitParameter.BitMaskValue & currentParameterValueDictionary[bitParameter.BaseParameterName];

                var selection = bitParameter.Selections.FirstOrDefault(s => s.BitSelectionValue == selectedValue);
                // When no selection matches, the parameter keeps its old selection, nothing is
                // recorded for its Id, and the next parameter with that Id is masked again.
                if (selection != null)
                {
                    bitParameter.SelectedValue = selection;
                    bitParameterValueDictionary.Add(bitParameter.Id, selection.Id);
                    SetParameterValue(bitParameter);
                }
            }
        }

        /// <summary>
        /// Runs synchronously on the UI dispatcher. It replaces each RegularParameter of the block
        /// with a fresh one built from ParameterEngine info. Other parameter types are left as they
        /// are.
        /// </summary>
        private void UpdateTemplateBlockParameters(TemplateBlock templateBlock)
        {      
            Application.Current.Dispatcher.Invoke(() =>
            {
                for (int i = 0; i < templateBlock.Parameters.Count; i++)
                {
                    if (templateBlock.Parameters[i] is RegularParameter)
                    {
                        // These six values are read from the old object before it is replaced.
                        bool isHidden = ((RegularParameter)templateBlock.Parameters[i]).IsHidden;
                        int hiddenSetValue = ((RegularParameter)templateBlock.Parameters[i]).HiddenSetValue;
                        bool hasBitParameters = ((RegularParameter)templateBlock.Parameters[i]).HasBitParameters;
                        bool isAnalogOutputParameter = ((RegularParameter)templateBlock.Parameters[i]).IsAnalogOutputParameter;
                        ValueDisplayType valueDisplayType = ((RegularParameter)templateBlock.Parameters[i]).ValueDisplayType;
                        string detailedDescription = ((RegularParameter)templateBlock.Parameters[i]).DetailedDescription;

                        // The new object takes the same list position, and the six saved values
                        // are copied onto it so they survive the refresh.
                        templateBlock.Parameters[i] = RegularParameter.Convert(ParameterEngine.GetParameterInfo(((RegularParameter)templateBlock.Parameters[i]).Name));
                        ((RegularParameter)templateBlock.Parameters[i]).IsHidden = isHidden;
                        ((RegularParameter)templateBlock.Parameters[i]).HiddenSetValue = hiddenSetValue;
                        ((RegularParameter)templateBlock.Parameters[i]).HasBitParameters = hasBitParameters;
                        ((RegularParameter)templateBlock.Parameters[i]).IsAnalogOutputParameter = isAnalogOutputParameter;
                        ((RegularParameter)templateBlock.Parameters[i]).DetailedDescription = detailedDescription;
                        ((RegularParameter)templateBlock.Parameters[i]).ValueDisplayType = valueDisplayType;
                    }
                }
            });
        }

        #endregion

      #region Simulation

        /// <summary>
        /// This method will update the block's simulated value as the next block's value.
        /// </summary>
        /// <param name="blockModel"></param>
        private void UpdateBlockSimulatedValue(BlockModel blockModel)
        {
            // Uses the first connection in the active diagram whose source is this block. Nothing
            // changes if there is no such connection, no live data, or live data that contains
            // "x".
            Application.Current.Dispatcher.Invoke(() =>
            {
                var nextConnection = ActiveBlockDiagram.Connections.FirstOrDefault(c => (c.Source?.Content as BlockModel) == blockModel);
                var nextBlockLink = nextConnection?.Content as BlockLinkModel;
                if (nextBlockLink?.LiveData != null && !nextBlockLink.LiveData.Contains("x"))
                {
                    double result = ParseLiveDataString(nextBlockLink?.LiveData);
                    // The parsed value is scaled by 100. A logic block keeps the scaled value, and
                    // other blocks divide it by 100. For "12.5", a logic block gets 1250 and any
                    // other block gets 12.5.
                    blockModel.TemplateBlock.SimulatedValue = blockModel.TemplateBlock.IsLogicBlock ? result : result / 100;
                }
            });
        }

        /// <summary>
        /// Compares the text with the localized true and false words first. Any other text is
        /// parsed as a number.
        /// </summary>
        private double ParseLiveDataString(string liveData)
        {
            if (liveData == CultureManager.GetLocalizedString("Boolean_False"))
            {
                return 0.0;
            }
            else if (liveData == CultureManager.GetLocalizedString("Boolean_True"))
            {
                return 1.0;
            }

            double value;
            // Only digits, dots and the minus sign are kept before parsing. If parsing fails, value
            // stays 0, so the result is 0. The dot is read as the decimal point, as the drive
            // engine writes it, whatever the computer's culture.
            double.TryParse(Regex.Replace(liveData ?? string.Empty, "[^0-9.-]", ""), NumberStyles.Float, CultureInfo.InvariantCulture, out value);

            // Only numeric text is multiplied by 100. The localized True gives 1.0, but the text
            // "1" gives 100.
            return value * 100;
        }

        #endregion
    }
}
