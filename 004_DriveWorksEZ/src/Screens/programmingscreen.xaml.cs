/*
 * Code-behind for the programming screen, which shows one BlockDiagram per page of the
 * ProgrammingViewModel. The static constructor registers class-wide command bindings for save,
 * copy, cut, paste, duplicate, cancel-edit and help, so the static handlers find the screen, view
 * model, active page and active diagram through ScreenManager each time they run. Loading a page
 * and pasting both use two static dictionaries keyed by diagram. The required order is: reset the
 * lists with SetUpConnectionDictionaryForDiagram, attach the deserialization handlers, run Load or
 * CustomPaste, detach the handlers, then call AddDeserializedData. That last call turns the
 * captured shapes and connections into nodes and links on the page's GraphSource. Keyboard
 * bindings, drag and drop from the toolbox, selection tracking and the mouse-position readout
 * complete the screen.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Diagrams;
using Telerik.Windows.Diagrams.Core;
using DmcLib.Logging;
using DmcLib.Wpf.Commands;
using DriveWorksEZ.Base;
using DriveWorksEZ.Core;
using DriveWorksEZ.CustomControls;
using DriveWorksEZ.Enums;
using DriveWorksEZ.Utilities;
using DriveWorksEZ.Models;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;
using System.Windows.Shell;
using DriveWorksEZ.Windows;
using Telerik.Windows.DragDrop;
using Telerik.Windows.Controls.Diagrams.Extensions.ViewModels;
using Color = System.Windows.Media.Color;

namespace DriveWorksEZ.Screens
{
   /// <summary>
   /// Interaction logic for ProgrammingScreen.xaml
   /// </summary>
   public partial class ProgrammingScreen
   {
      #region fields

      /// <summary>
      /// Shapes captured by Diagram_ShapeDeserialized during a Load or CustomPaste, one list per
      /// diagram. The field is static so the static command handlers can reach it.
      /// SetUpConnectionDictionaryForDiagram replaces a diagram's list, and it is emptied for every
      /// diagram whenever any diagram unloads.
      /// </summary>
      private static readonly Dictionary<BlockDiagram, List<IShape>> deserializedShapes;
      /// <summary>
      /// Companion to deserializedShapes that holds the captured connections. After a load,
      /// BlockDiagram_OnLoaded also reads it to copy the saved connection points back onto the live
      /// connections.
      /// </summary>
      private static readonly Dictionary<BlockDiagram, List<IConnection>> deserializedConnections;

      #endregion

      #region Constructors

      /// <summary>
      /// Initializes static members of the <see cref="ProgrammingScreen"/> class.
      /// </summary>
      static ProgrammingScreen()
      {
         // Both dictionaries are created once per application domain, before any screen instance
         // or static handler can use them.
         deserializedShapes = new Dictionary<BlockDiagram, List<IShape>>();
         deserializedConnections = new Dictionary<BlockDiagram, List<IConnection>>();

         // The save handler looks up the view model when the command runs, not when the binding is
         // registered.
         CommandBinding cmdSave = new CommandBinding(DiagramCommands.Save, (sender, e) => GetProgrammingViewModel().SaveProject());
         CommandBinding cmdPaste = new CommandBinding(DiagramCommands.Paste, ExecutePaste, CanExecutePaste);
         CommandBinding cmdCopy = new CommandBinding(DiagramCommands.Copy, ExecuteCopy, CanExecuteCopy);
         // Duplicate is registered only for BlockDiagram, so it runs only when the routed command
         // reaches a diagram.
         CommandBinding cmdex = new CommandBinding(DiagramCommands.Duplicate, Duplicate);
         CommandBinding cmdCut = new CommandBinding(DiagramCommands.Cut, ExecuteCut, CanExecuteCut);
         CommandBinding cmdHelp = new CommandBinding(ApplicationCommands.Help, ShowHelpExecuted);
         CommandBinding cmdCancelEdit = new CommandBinding(DiagramCommands.CancelEdit, CancelEdit);

         // Classwide handlers:
         CommandManager.RegisterClassCommandBinding(typeof(MainWindow), cmdSave);
         // Save is registered only on MainWindow, so Ctrl+S is handled wherever focus is inside
         // the main window.
         CommandManager.RegisterClassCommandBinding(typeof(BlockDiagram), cmdex);

         // Cancel-edit, paste, cut and copy are each registered on both MainWindow and
         // BlockDiagram, so the command finds a handler whether it is raised inside a diagram or
         // elsewhere in the window.
         CommandManager.RegisterClassCommandBinding(typeof(MainWindow), cmdCancelEdit);
         CommandManager.RegisterClassCommandBinding(typeof(BlockDiagram), cmdCancelEdit);

         CommandManager.RegisterClassCommandBinding(typeof(MainWindow), cmdPaste);
         CommandManager.RegisterClassCommandBinding(typeof(BlockDiagram), cmdPaste);

         CommandManager.RegisterClassCommandBinding(typeof(MainWindow), cmdCut);
         CommandManager.RegisterClassCommandBinding(typeof(BlockDiagram), cmdCut);

         CommandManager.RegisterClassCommandBinding(typeof(MainWindow), cmdCopy);
         CommandManager.RegisterClassCommandBinding(typeof(BlockDiagram), cmdCopy);

         // Help is registered on FrameworkElement, so it covers every framework element.
         // ShowHelpExecuted uses the sender for a topic only when that sender is a BlockDiagram.
         CommandManager.RegisterClassCommandBinding(typeof(FrameworkElement), cmdHelp);
      }

      /// <summary>
      /// Handles the Help command.
      /// </summary>
      /// <param name="sender">The source of the event.</param>
      /// <param name="e">The <see cref="ExecutedRoutedEventArgs"/> instance containing the event data.</param>
      public static void ShowHelpExecuted(object sender, ExecutedRoutedEventArgs e)
      {
         var viewModel = GetProgrammingViewModel();

         // Only a BlockDiagram sender can supply a block. Its first selected IBlock gives the
         // topic link; with no diagram or no selected block, a null link is passed together with
         // the help file path.
         var block = (sender as FrameworkElement) is BlockDiagram ? (sender as FrameworkElement) as BlockDiagram : null;
         var blockModel = block?.SelectedItems.OfType<IBlock>().FirstOrDefault();

         HelpProvider.ShowHelpTopic(blockModel?.HelpFileLink, viewModel.GetHelpFilePath());
      }

      /// <summary>
      /// Static handler for DiagramCommands.CancelEdit. It has the same effect as EscapeCommand but
      /// reaches the view model through the screen lookup, and it does nothing when no programming
      /// screen is registered.
      /// </summary>
      private static void CancelEdit(object sender, ExecutedRoutedEventArgs e)
      {
         var viewModel = GetProgrammingViewModel();
         if (viewModel != null)
         {
            viewModel.IsPanEnabled = false;
            viewModel.IsInsertTextEnabled = false;
         }
      }

      /// <summary>
      /// Initializes a new instance of the <see cref="ProgrammingScreen"/> class.
      /// </summary>
      public ProgrammingScreen()
      {
         // InitializeComponent must run first because the lines below read Resources and the named
         // BlockToolbox element.
         InitializeComponent();

         // use the cursor of the HandIcon textblock resource for panning
         DiagramCursors.Panning = ((TextBlock)Resources["HandIcon"]).Cursor;

         // enlarge the connector activation and hit test radius to make connections easier to make
         DiagramConstants.ConnectorActivationRadius = 180;
         // These are static Telerik settings, so the 180 radius applies to every diagram in the
         // process, not only to this screen.
         DiagramConstants.ConnectorHitTestRadius = 180;

         // Drags can only start from the block toolbox. Completion is handled on the whole screen,
         // so the temporary dragged block is cleaned up wherever the drop ends.
         DragDropManager.AddDragInitializeHandler(this.BlockToolbox, DragDropManager_OnDragInitialize);
         DragDropManager.AddDragDropCompletedHandler(this, DragDropManager_OnDragDropCompleted);

         // The view model is assigned after construction, so the handler follows the DataContext.
         this.DataContextChanged += (sender, e) =>
         {
            // Unsubscribing from the replaced view model stops its ActivePageChanged from still
            // calling this screen.
            if (e.OldValue is ProgrammingViewModel old)
            {
               old.ActivePageChanged -= this.ProgrammingViewModel_ActivePageChanged;
            }
            if (e.NewValue is ProgrammingViewModel vm)
            {
               vm.ActivePageChanged += this.ProgrammingViewModel_ActivePageChanged;
            }
         };

         // Ctrl+N, Ctrl+O and Ctrl+W go through RoutedKeyboardCommand. It runs New and Open only
         // when there is no active diagram, and Close only when there is an enabled active
         // diagram.
         InputBindings.Add(new KeyBinding(new RelayCommand(a => RoutedKeyboardCommand(DiagramCommand.New)), Key.N, ModifierKeys.Control));
         InputBindings.Add(new KeyBinding(new RelayCommand(a => RoutedKeyboardCommand(DiagramCommand.Open)), Key.O, ModifierKeys.Control));
         InputBindings.Add(new KeyBinding(new RelayCommand(a => RoutedKeyboardCommand(DiagramCommand.Close)), Key.W, ModifierKeys.Control));
         // Escape is routed to EscapeCommand, which leaves pan and text-insertion modes.
         InputBindings.Add(new KeyBinding(new RelayCommand(a => this.EscapeCommand()), Key.Escape, ModifierKeys.None));
         InputBindings.Add(new KeyBinding(new RelayCommand(a => RoutedKeyboardCommand(DiagramCommand.ToggleSnapToGrid)), Key.T, ModifierKeys.Control));
         // Plain arrow keys nudge by a small step; the Shift+arrow bindings below shove by a large
         // step.
         InputBindings.Add(new KeyBinding(new RelayCommand(a => this.NudgeBlock(Direction.Left)), Key.Left, ModifierKeys.None));
         InputBindings.Add(new KeyBinding(new RelayCommand(a => this.NudgeBlock(Direction.Right)), Key.Right, ModifierKeys.None));
         InputBindings.Add(new KeyBinding(new RelayCommand(a => this.NudgeBlock(Direction.Up)), Key.Up, ModifierKeys.None));
         InputBindings.Add(new KeyBinding(new RelayCommand(a => this.NudgeBlock(Direction.Down)), Key.Down, ModifierKeys.None));
         // Both nudge and shove do nothing unless the active page has a selected block.
         InputBindings.Add(new KeyBinding(new RelayCommand(a => this.ShoveBlock(Direction.Left)), Key.Left, ModifierKeys.Shift));
         InputBindings.Add(new KeyBinding(new RelayCommand(a => this.ShoveBlock(Direction.Right)), Key.Right, ModifierKeys.Shift));
         InputBindings.Add(new KeyBinding(new RelayCommand(a => this.ShoveBlock(Direction.Up)), Key.Up, ModifierKeys.Shift));
         InputBindings.Add(new KeyBinding(new RelayCommand(a => this.ShoveBlock(Direction.Down)), Key.Down, ModifierKeys.Shift));
      }

      #endregion

      #region Methods
      /// <summary>
      /// This method nudges the selected blocks a small step in the given direction.
      /// </summary>
      /// <param name="direction">The direction for nudging.</param>
      private void NudgeBlock(Direction direction)
      {
         // The Nudge parameter string is the enum name followed by a step size; Direction.Left
         // gives "Left;Small". The selected connections are redrawn afterwards so the links follow
         // the moved blocks.
         if (GetActivePage()?.SelectedBlock != null)
         {
            DiagramCommands.Nudge.Execute(direction + ";Small", null);
            GetActiveDiagram().RedrawSelectedConnections();
         }
      }

      /// <summary>
      /// This method shoves the selected blocks a large step in the given direction.
      /// </summary>
      /// <param name="direction">The direction for shoving.</param>
      private void ShoveBlock(Direction direction)
      {
         if (GetActivePage()?.SelectedBlock != null)
         {
            // Same as NudgeBlock except for the "Large" step, so Direction.Up sends "Up;Large".
            DiagramCommands.Nudge.Execute(direction + ";Large", null);
            GetActiveDiagram().RedrawSelectedConnections();
         }
      }

      // leaves the pan and text insertion modes
      public void EscapeCommand()
      {
         // Instance counterpart of CancelEdit: it reads this screen's own DataContext and does
         // nothing if that is not a ProgrammingViewModel.
         ProgrammingViewModel vm = DataContext as ProgrammingViewModel;
         if (vm != null)
         {
            vm.IsPanEnabled = false;
            vm.IsInsertTextEnabled = false;
         }
      }

      /// <summary>
      /// Gets serialized definitions of all the active diagrams.
      /// </summary>
      /// <param name="pageId">optional pageID. If 0, will return the serializatin of all pages.</param>
      /// <returns></returns>
      public static Dictionary<int, string> GetSerializedDiagrams(int pageId = 0)
      {
         // Maps each page ID to that page's diagram XML with the declaration removed. A page whose
         // diagram container has not been generated gets a null from GetDiagramForPage and is left
         // out.
         var serializedDiagrams = new Dictionary<int, string>();
         var viewModel = GetProgrammingViewModel();
         if (viewModel != null)
         {
            // A pageId of 0 selects every page; any other value selects only the pages with that
            // ID.
            foreach (var page in viewModel.Pages.Where(p => p.ID == pageId || pageId == 0))
            {
               var diagram = GetDiagramForPage(page);

               if (diagram != null)
               {
                  // serialize the diagram in memory and keep the serialized string for when the subroutine's pages are generated
                  string serializedDiagram = diagram.Save();

                  // the following code removes the XML declaration from the serialized diagram. This 
                  // is done because when the SubroutinePage's serialized value is serialized, the 
                  // XML will now contain two declaration statements and cause errors
                  const string xmlDeclaration = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
                  // The ordinal search finds the exact declaration, and everything up to and
                  // including it is dropped, so "<?xml ...?><RadDiagram>" becomes "<RadDiagram>".
                  // If nothing follows the declaration, the length check keeps the string
                  // unchanged.
                  int declarationIndex = serializedDiagram.IndexOf(xmlDeclaration, StringComparison.Ordinal);
                  if (declarationIndex >= 0 && serializedDiagram.Length > declarationIndex + xmlDeclaration.Length)
                  {
                     serializedDiagram = serializedDiagram.Substring(declarationIndex + xmlDeclaration.Length);
                  }

                  // Two pages with the same ID would make Dictionary.Add throw an
                  // ArgumentException.
                  serializedDiagrams.Add(page.ID, serializedDiagram);
               }
            }
         }

         return serializedDiagrams;
      }

      /// <summary>
      /// Executes the save or load subroutine.
      /// </summary>
      /// <param name="subroutineFileName">Name of the subroutine file.</param>
      /// <param name="directory">The directory.</param>
      /// <param name="subroutinePage">The subroutine page.</param>
      /// <param name="isExportCommand">Flags whether it is an Import or Export command.</param>
      public static void ExecuteSaveOrLoadSubroutine(string subroutineFileName, string directory, SubroutinePage subroutinePage, bool isExportCommand)
      {
         // Static entry point for subroutine import and export; it combines the page's current
         // diagram XML with the view model call.
         var viewModel = GetProgrammingViewModel();

         // create the default empty diagram
         var serializedDiagram = default(KeyValuePair<int, string>);

         // try to find a serialized diagram that has the same ID as the page
         if (subroutinePage != null)
         {
            // With no subroutine page, or no diagram for it, the pair stays default (key 0, value
            // null) and is passed on as is.
            serializedDiagram = GetSerializedDiagrams(subroutinePage.ID).FirstOrDefault();
         }

         viewModel.SaveOrLoadSubroutine(subroutineFileName, directory, subroutinePage, serializedDiagram, isExportCommand);
      }

      private void OnListBoxItemContainerFocused(object sender, RoutedEventArgs e)
      {
         // Selects the list item whose container received focus, so keyboard focus and selection
         // move together.
         var source = sender as ListBoxItem;
         source.IsSelected = true;
      }

      #endregion


      #region routed events
      /// <summary>
      /// Cut is enabled only when the active diagram has a selection and monitoring is not active;
      /// MonitorActive overrides everything else.
      /// </summary>
      private static void CanExecuteCut(object sender, CanExecuteRoutedEventArgs e)
      {
         bool isEnabled = false;
         var diagram = GetActiveDiagram();
         if (diagram != null)
         {
            isEnabled = diagram.SelectedItems.Any();
         }

         if (GetProgrammingViewModel().MonitorActive)
         {
            isEnabled = false;
         }

         e.CanExecute = isEnabled;
      }

      private static void ExecuteCut(object sender, ExecutedRoutedEventArgs e)
      {
         try
         {
            // Cut works only on the active page's diagram, whatever element raised the command.
            var diagram = GetActiveDiagram();
            if (diagram != null)
            {
               if (!diagram.SelectedItems.Any())
               {
                  return;
               }

               // ToList takes a fixed copy, so the call below does not enumerate the live
               // SelectedItems collection while it may change.
               var selection = diagram.SelectedItems.ToList();
               diagram.SelectBlocksAndAssociatedConnections(selection);

               diagram.CustomCut();
            }
         }
         catch (Exception ex)
         {
            // Failures are logged and not rethrown, so no exception escapes the routed command.
            EventLog.LogError("Failed to cut data on canvas. Exception: {0}", ex);
         }
      }

      private static void CanExecutePaste(object sender, CanExecuteRoutedEventArgs e)
      {
         bool isEnabled = false;
         var diagram = GetActiveDiagram();

         if (diagram != null)
         {
            try
            {
               var viewModel = GetProgrammingViewModel();
               // Paste is enabled only when the session clipboard text contains the Telerik
               // DiagramMetadata type name. AllowPaste is set to match, so the diagram's own paste
               // agrees with the command state.
               isEnabled = viewModel.Session.ClipboardData.Contains("Telerik.Windows.Diagrams.Core.DiagramMetadata");
               if (viewModel.MonitorActive)
               {
                  isEnabled = false;
               }
               diagram.AllowPaste = isEnabled;
            }
            catch (Exception ex)
            {
               // If reading the clipboard throws, paste is disabled on both the command and the
               // diagram.
               EventLog.LogError("Failed to get clipboard data. Exception: {0}", ex);
               diagram.AllowPaste = false;
            }
         }

         e.CanExecute = isEnabled;
      }

      private static void CanExecuteCopy(object sender, CanExecuteRoutedEventArgs e)
      {
         // Uses the same rule as CanExecuteCut: there must be a selection on the active diagram
         // and monitoring must be inactive.
         bool isEnabled = false;
         var diagram = GetActiveDiagram();
         if (diagram != null)
         {
            isEnabled = diagram.SelectedItems.Any();
         }

         if (GetProgrammingViewModel().MonitorActive)
         {
            isEnabled = false;
         }

         e.CanExecute = isEnabled;
      }

      /// <summary>
      /// Keyboard-path check for a given diagram. It uses the same selection-and-monitor rule as
      /// the static CanExecuteCopy and CanExecuteCut, and RoutedKeyboardCommand adds the AllowCopy
      /// or AllowCut flag.
      /// </summary>
      private bool CanExecuteCopyOrCut(BlockDiagram diagram)
      {
         var isEnabled = false;

         if (diagram != null)
         {
            isEnabled = diagram.SelectedItems.Any();
         }

         if (GetProgrammingViewModel().MonitorActive)
         {
            isEnabled = false;
         }

         return isEnabled;
      }

      /// <summary>
      /// This keyboard-path check is looser than the static CanExecutePaste: any non-blank
      /// clipboard text enables paste, with no look for the metadata marker.
      /// </summary>
      private bool CanExecutePaste(BlockDiagram diagram)
      {
         var isEnabled = false;

         if (diagram != null)
         {
            isEnabled = !string.IsNullOrWhiteSpace(GetProgrammingViewModel().Session.ClipboardData);
         }

         if (GetProgrammingViewModel().MonitorActive)
         {
            isEnabled = false;
         }

         return isEnabled;
      }

      private static void ExecuteCopy(object sender, ExecutedRoutedEventArgs e)
      {
         try
         {
            var diagram = GetActiveDiagram();
            var activePage = GetActivePage();

            // Copy requires both an active diagram and an active page. The monitor state is gated
            // by CanExecuteCopy, not here.
            if (diagram != null && activePage != null)
            {
               diagram.CustomCopy();
            }
         }
         catch (Exception ex)
         {
            EventLog.LogError("Failed to copy data from canvas. Exception: {0}", ex);
         }
      }

      private static void ExecutePaste(object sender, ExecutedRoutedEventArgs e)
      {
         try
         {
            var diagram = GetActiveDiagram();
            var activePage = GetActivePage();

            if (diagram != null && activePage != null)
            {
               // Order matters here. The capture lists are reset and the handlers attached before
               // CustomPaste, so every shape and connection the paste raises is collected for this
               // diagram only.
               SetUpConnectionDictionaryForDiagram(diagram);
               diagram.ShapeDeserialized += Diagram_ShapeDeserialized;
               diagram.ConnectionDeserialized += Diagram_ConnectionDeserialized;

               // IsDeserializing is cleared and the handlers detached in finally, so the graph
               // source and the diagram's events go back to normal even if CustomPaste throws.
               activePage.GraphSource.IsDeserializing = true;
               try
               {
                  diagram.CustomPaste();

                  // First() throws InvalidOperationException if the paste pushed nothing onto the
                  // undo stack; the outer catch then logs it and AddDeserializedData is skipped.
                  var command = diagram.UndoRedoService.UndoStack.ToList().First();
                  // Remove the paste command from the undo stack. The deserialized data is added
                  // to the Graph Source below through an undoable command of its own.
                  diagram.UndoRedoService.RemoveCommand(command);
               }
               finally
               {
                  activePage.GraphSource.IsDeserializing = false;
                  diagram.ShapeDeserialized -= Diagram_ShapeDeserialized;
                  diagram.ConnectionDeserialized -= Diagram_ConnectionDeserialized;
               }

               // clear the selection due to a bug encountered on canvas with the drawing of connections on the newly added nodes.
               (GetActiveDiagram().ServiceLocator.GetService<ISelectionService<IDiagramItem>>() as SelectionService)?.ClearSelection();

               // Runs as an undoable command by default, so a single undo removes all the pasted
               // nodes and links together.
               AddDeserializedData(diagram, activePage);
            }
         }
         catch (Exception ex)
         {
            EventLog.LogError("Failed to paste data on canvas. Exception: {0}", ex);
         }
      }

      private static bool DiagramCanCopy(BlockDiagram diagram)
      {
         // True only when a diagram exists, it allows copying, it has a selection and monitoring
         // is off. A null SelectedItems counts as no selection.
         return diagram?.AllowCopy == true && diagram.SelectedItems?.Any() == true && !GetProgrammingViewModel().MonitorActive;
      }

      private static void DiagramCopy()
      {
         var diagram = GetActiveDiagram();

         if (DiagramCanCopy(diagram))
         {
            diagram.CustomCopy();
         }
      }

      private static bool DiagramCanCut(BlockDiagram diagram)
      {
         // Same rule as DiagramCanCopy but checks AllowCut.
         return diagram?.AllowCut == true && diagram.SelectedItems?.Any() == true && !GetProgrammingViewModel().MonitorActive;
      }

      private static void DiagramCut()
      {
         // Same path as ExecuteCut, but guarded by DiagramCanCut instead of a CanExecute handler.
         var diagram = GetActiveDiagram();
         if (DiagramCanCut(diagram))
         {
            try
            {
               var selection = diagram.SelectedItems.ToList();
               diagram.SelectBlocksAndAssociatedConnections(selection);

               diagram.CustomCut();
            }
            catch (Exception ex)
            {
               EventLog.LogError("Failed to cut data on canvas. Exception: {0}", ex);
            }
         }
      }

      private static bool DiagramCanPaste(BlockDiagram diagram)
      {
         // Paste only needs a diagram and an inactive monitor here; DiagramPaste adds the
         // non-blank clipboard test.
         return diagram != null &&
            (!GetProgrammingViewModel().MonitorActive);
      }

      private static void DiagramPaste()
      {
         BlockDiagram diagram = GetActiveDiagram();
         var copiedData = GetProgrammingViewModel().Session.ClipboardData;
         if (DiagramCanPaste(diagram) && !string.IsNullOrWhiteSpace(copiedData))
         {
            // Null sender and arguments are enough because ExecutePaste reads neither.
            ExecutePaste(null, null);
         }
      }

      /// <summary>
      /// Diagram commands run only when there is an active diagram and it is enabled. New and Open
      /// run only when there is no active diagram at all, so a disabled diagram blocks both groups.
      /// </summary>
      private void RoutedKeyboardCommand(DiagramCommand command)
      {
         var diagram = GetActiveDiagram();
         var vm = GetProgrammingViewModel();

         if (diagram != null && diagram.IsEnabled)
         {

            switch (command)
            {
               case DiagramCommand.Copy:
                  // Copy calls CustomCopy directly, while Cut below goes through ExecuteCut so the
                  // associated connections are selected first.
                  if (diagram.AllowCopy && this.CanExecuteCopyOrCut(diagram))
                  {
                     diagram.CustomCopy();
                  }

                  break;
               case DiagramCommand.Cut:
                  if (diagram.AllowCut && this.CanExecuteCopyOrCut(diagram))
                  {
                     ExecuteCut(this, null);
                  }

                  break;
               case DiagramCommand.Paste:
                  if (this.CanExecutePaste(diagram))
                  {
                     // Paste goes through ExecutePaste, so pasted data follows the capture-and-add
                     // path and lands on the undo stack as a single command.
                     ExecutePaste(this, null);
                  }

                  break;
               case DiagramCommand.Undo:
                  if (diagram.AllowUndo)
                  {
                     diagram.Undo();
                  }

                  break;
               case DiagramCommand.Redo:
                  if (diagram.AllowRedo)
                  {
                     diagram.Redo();
                  }

                  break;
               case DiagramCommand.SelectAll:
                  diagram.SelectAll();
                  break;
               case DiagramCommand.Delete:
                  if (diagram.AllowDelete)
                  {
                     diagram.Delete();
                  }
                  break;
               case DiagramCommand.Close:
                  // Close runs only when the session reports an open project.
                  if (vm?.Session?.IsProjectOpen == true)
                  vm.CloseProjectCommand.Execute(null);
                  break;
               case DiagramCommand.ToggleSnapToGrid:
                  vm.ToggleSnapToItemsCommand.Execute(null);
                  break;
               default:
                  break;
            }
         }

         if (diagram == null)
         {
            switch (command)
            {
               case DiagramCommand.New:
                  // New and Open run only when no project is open, so they cannot replace an open
                  // project from this key path.
                  if (vm?.Session?.IsProjectOpen != true)
                  vm?.NewProjectCommand.Execute(null);
                  break;
               case DiagramCommand.Open:
                  if (vm?.Session?.IsProjectOpen != true)
                  vm?.OpenProjectCommand.Execute(null);
                  break;
               default:
                  break;
            }
         }
      }

      /// <summary>
      /// The toolbar Undo and Redo buttons use the same guarded path as the keys, so they do
      /// nothing without an enabled active diagram or when AllowUndo or AllowRedo is false.
      /// </summary>
      private void UndoButton_Click(object sender, RoutedEventArgs e) => RoutedKeyboardCommand(DiagramCommand.Undo);

      private void RedoButton_Click(object sender, RoutedEventArgs e) => RoutedKeyboardCommand(DiagramCommand.Redo);

      private void BlockDiagram_OnUnloaded(object sender, RoutedEventArgs e)
      {
         // Unloading any one diagram clears the capture lists of all diagrams, not only its own.
         deserializedShapes.Clear();
         deserializedConnections.Clear();
      }

      /// <summary>
      /// Occurs when the BlockDiagram loads.
      /// </summary>
      /// <param name="sender">The source of the event.</param>
      /// <param name="e">The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event data.</param>
      private void BlockDiagram_OnLoaded(object sender, RoutedEventArgs e)
      {
         var programmingVm = GetProgrammingViewModel();
         // BlockDiagram_OnLoaded rebuilds the page from its stored XML, restores positions and
         // connection points, then hands the layout to the view model.
         var blockDiagram = sender as BlockDiagram;

         if (blockDiagram != null)
         {
            // We are deserializing the shapes from memory.
            var page = blockDiagram.DataContext as PageBase;

            // Only pages that carry serialized XML are rebuilt. With an empty string the rebuild
            // is skipped, but the position, connection and layout steps below still run.
            if (!string.IsNullOrEmpty(page?.SerializedDiagram))
            {
               // Setup an empty shape and connection collection
               SetUpConnectionDictionaryForDiagram(blockDiagram);

               blockDiagram.ShapeDeserialized += Diagram_ShapeDeserialized;
               blockDiagram.ConnectionDeserialized += Diagram_ConnectionDeserialized;

               // Load runs while the graph source is flagged as deserializing, and the capture
               // handlers collect what it creates.
               page.GraphSource.IsDeserializing = true;
               blockDiagram.Load(page.SerializedDiagram);
               page.GraphSource.IsDeserializing = false;

               blockDiagram.ShapeDeserialized -= Diagram_ShapeDeserialized;
               blockDiagram.ConnectionDeserialized -= Diagram_ConnectionDeserialized;

               // We reuse the block number information from the deserialization which will happen for each
               // page that is deserialized. In every other case we recreate the block numbers.
               page.GraphSource.UseExistingBlockNumbers = true;
               
               try
               {
                  // undoable is false so loading a page leaves no entry on the undo stack. Any
                  // failure is treated as a corrupt file: OnCorruptFileDetected is raised and the
                  // handler returns early, which leaves UseExistingBlockNumbers true and
                  // SerializedDiagram unchanged.
                  AddDeserializedData(blockDiagram, page, false);
               }
               catch (Exception)
               {
                  if (programmingVm != null)
                  {
                     programmingVm.OnCorruptFileDetected();
                  }
                  return;
               }
               
               // Resetting the flag lets later additions get fresh block numbers. Clearing
               // SerializedDiagram makes a later load of this diagram skip deserialization.
               page.GraphSource.UseExistingBlockNumbers = false;
               page.SerializedDiagram = string.Empty;
            }

            // If no diagram is active yet, UpdateActiveBlockDiagram picks the active page's
            // diagram, which need not be the one that just loaded.
            if (programmingVm?.ActiveBlockDiagram == null)
            {
               UpdateActiveBlockDiagram();
            }

            // Model positions are copied from the loaded shapes, for blocks here and for comments
            // in the loop below.
            var blockShapes = blockDiagram.Shapes.OfType<BlockShape>().ToList();
            
            foreach (var blockShape in blockShapes)
            {
               var blockModel = blockShape.DataContext as BlockModel;
               if (blockModel != null)
               {
                  // We need to set the position after the deserialization of the shape because the serialization position
                  // is incorrect for missing blocks.
                  blockModel.Position = blockShape.Position;
               }
            }

            foreach (var shape in blockDiagram.Shapes.OfType<CommentShape>().ToList())
            {
               var comment = shape.DataContext as CommentModel;
               if (comment != null)
               {
                  comment.Position = shape.Position;
               }
            }

            // We need to restore the connection points which were previously deserialized.

            List<IConnection> shapeList;
            // The list holds connections captured during the Load above or an earlier paste. It
            // survives until SetUpConnectionDictionaryForDiagram replaces it or an unload clears
            // it.
            deserializedConnections.TryGetValue(blockDiagram, out shapeList);
            if (shapeList != null)
            {
               foreach (var connection in blockDiagram.Connections.OfType<BlockConnection>().ToList())
               {
                  // Only blocks will have connection points.
                  if (connection.ConnectionPoints != null)
                  {
                     // A captured connection is paired with a live one when both the start and end
                     // points are equal; the first match wins.
                     var shape = shapeList.FirstOrDefault(lc => lc.StartPoint == connection.StartPoint && lc.EndPoint == connection.EndPoint);

                     // We only want to restore the connection points if they still have the same number of points as before.
                     if (shape != null && shape.ConnectionPoints.Count == connection.ConnectionPoints.Count)
                     {
                        // Routing is turned off so the restored points are not recomputed. A
                        // captured path of 3 points is copied onto a live connection of 3 points,
                        // while a live connection with 2 points keeps its own route.
                        connection.Route = false;
                        for (int i = 0; i < connection.ConnectionPoints.Count; i++)
                        {
                           var tempPoint = shape.ConnectionPoints[i];
                           connection.ConnectionPoints[i] = new System.Windows.Point(tempPoint.X, tempPoint.Y);
                        }
                     }
                  }
               }
            }

            // BlocksAdded marks the page as populated. From then on, Diagram_ShapeDeserialized
            // drops subroutine output blocks that are deserialized into this page.
            page.BlocksAdded = true;
            programmingVm.UpdateLayout(page, blockDiagram, true);
         }

         // A new project is saved once, when its diagram first loads; clearing the flag stops
         // later loads from saving again.
         if (programmingVm.IsNewProject)
         {
            programmingVm.SaveProject();
            programmingVm.IsNewProject = false;
         }
      }

      private void BlockDiagram_OnCommandExecuted(object sender, CommandRoutedEventArgs e)
      {
         // Every command the diagram executes is forwarded, so the view model can react to changes
         // made on the canvas.
         GetProgrammingViewModel().OnCommandExecuted(e);
      }

      private void BlockDiagram_CommentChanged(object sender, PropertyChangedEventArgs e)
      {
         // Comment edits are forwarded through the same path with null arguments, since they
         // produce no diagram command.
         GetProgrammingViewModel().OnCommandExecuted(null);
      }

      /// <summary>
      /// Stores the block model in the dataformat for later retrieval in the diagram's drop event.
      /// </summary>
      /// <param name="sender">The source of the event.</param>
      /// <param name="e">The <see cref="Telerik.Windows.DragDrop.DragInitializeEventArgs" /> instance containing the event data.</param>
      private void DragDropManager_OnDragInitialize(object sender, DragInitializeEventArgs e)
      {
         // The drag data is the DataContext of the toolbox element that started the drag. The cast
         // assumes OriginalSource is a FrameworkElement.
         e.AllowedEffects = DragDropEffects.All;
         e.Data = ((FrameworkElement)e.OriginalSource).DataContext;

         var diagram = GetActiveDiagram();
         // With no active diagram, the event is marked handled and no drag visual is set.
         if (diagram == null)
         {
            e.Handled = true;
            return;
         }

         // The drag visual is built from the TemplateBlockDataTemplate resource with a margin of
         // 10. It is stored on the diagram too, so the diagram's drop handling can use it.
         diagram.DragVisual = new ContentControl()
         {
            Content = e.Data,
            ContentTemplate = this.Resources["TemplateBlockDataTemplate"] as DataTemplate,
            Margin = new Thickness(10)
         };

         var point = e.RelativeStartPoint;
         // Records the point where the element was grabbed, relative to that element.
         diagram.DragPosition = point;

         e.DragVisual = diagram.DragVisual;
      }

      /// <summary>
      /// Occurs when the drag completes. Removes the dragged block model from the page's graph source
      /// and its command from the undo stack.
      /// </summary>
      /// <param name="sender">The source of the event.</param>
      /// <param name="e">The <see cref="DragDropCompletedEventArgs"/> instance containing the event data.</param>
      private void DragDropManager_OnDragDropCompleted(object sender, DragDropCompletedEventArgs e)
      {
         var diagram = GetActiveDiagram();

         // Only perform this step if a block was added to the diagram.
         if (diagram?.DraggedBlockModel != null)
         {
            var page = diagram.DataContext as PageBase;
            // The temporary block model is removed from the page's graph source. The first entry
            // of the undo stack is then dropped as the command for this drag.
            page?.GraphSource.RemoveItem(diagram.DraggedBlockModel);

            // Do not keep this command on the undo stack.
            var command = diagram.UndoRedoService.UndoStack.ToList().First();
            diagram.UndoRedoService.RemoveCommand(command);

            // Clearing the drag state, the visual, the position and the snap guides lets the next
            // drag start fresh.
            e.Handled = true;
            diagram.DraggedBlockModel = null;
            diagram.DragVisual = null;
            diagram.DragPosition = new Point();
            diagram.SnapService.ClearSnap();
         }
      }

      #endregion

      #region DiagramEvent Handelers
      private static ProgrammingScreen GetProgrammingScreen()
      {
         // Finds the first registered screen whose DataContext is a ProgrammingViewModel. Every
         // static helper below goes through this lookup, so they all return null when no such
         // screen is registered.
         return ScreenManager.Screens?.FirstOrDefault(s => s.DataContext is ProgrammingViewModel) as ProgrammingScreen;
      }

      private static ProgrammingViewModel GetProgrammingViewModel()
      {
         return GetProgrammingScreen()?.DataContext as ProgrammingViewModel;
      }

      private static PageBase GetActivePage()
      {
         return GetProgrammingViewModel()?.ActivePage;
      }

      internal static BlockDiagram GetDiagramForPage(PageBase page)
      {
         var programmingScreen = GetProgrammingScreen();
         if (programmingScreen != null && page != null)
         {
            // The page's ContentPresenter comes from the ItemContainerGenerator of the Diagrams
            // items control and is searched for a BlockDiagram child. A container that has not
            // been generated yet gives null.
            var presenter = programmingScreen.Diagrams.ItemContainerGenerator.ContainerFromItem(page) as ContentPresenter;
            return presenter?.FindChildByType<BlockDiagram>();
         }
         return null;
      }

      private static BlockDiagram GetActiveDiagram()
      {
         // The active diagram is always looked up again from the view model's ActivePage, so it
         // follows page switches.
         var activePage = GetActivePage();

         var blockDiagram = GetDiagramForPage(activePage);
         return blockDiagram;
      }

      private static void SetUpConnectionDictionaryForDiagram(BlockDiagram blockDiagram)
      {
         // Fresh lists are installed whether or not an entry already exists, so data from a
         // previous load or paste is never mixed in.
         if (deserializedShapes.ContainsKey(blockDiagram))
         {
            deserializedShapes[blockDiagram] = new List<IShape>();
         }
         else
         {
            deserializedShapes.Add(blockDiagram, new List<IShape>());
         }

         if (deserializedConnections.ContainsKey(blockDiagram))
         {
            deserializedConnections[blockDiagram] = new List<IConnection>();
         }
         else
         {
            deserializedConnections.Add(blockDiagram, new List<IConnection>());
         }
      }

      private static void AddDeserializedData(BlockDiagram diagram, PageBase page, bool undoable = true)
      {
         // Turns the captured shapes and connections into node and link models, then adds them to
         // the page's GraphSource either as one undoable command or directly.
         var nodes = new List<NodeViewModelBase>();
         var links = new List<BlockLinkModel>();

         // Using the deserialized shapes and connectors, connecting points, we create a list of block models and block link models
         // These will be added to the viewmodel which will cause our designer canvas to show the newly added block and block links.
         if (deserializedShapes.TryGetValue(diagram, out var shapeList) &&
             deserializedConnections.TryGetValue(diagram, out var connections))
         {
            foreach (var shape in shapeList)
            {
               // Each captured shape contributes its content as a node.
               nodes.Add(shape.Content as NodeViewModelBase);
            }

            foreach (var connection in connections)
            {
               // A link is built only when both ends attach to BlockConnectors. The connector
               // shapes give the block models and the PortIds record which port is used on each
               // block.
               var sourceConnector = connection.SourceConnectorResult as BlockConnector;
               var targetConnector = connection.TargetConnectorResult as BlockConnector;

               if (sourceConnector != null && targetConnector != null)
               {
                  links.Add(new BlockLinkModel(
                     sourceConnector.Shape.Content as BlockModel,
                     targetConnector.Shape.Content as BlockModel,
                     sourceConnector.PortId,
                     targetConnector.PortId));
               }
            }
         }

         // Nodes are added before links so each link's blocks exist. The undo action below removes
         // links first, then nodes.
         Action<object> addDataCommand = x =>
         {
            nodes.ForEach(n => page.GraphSource.AddNode(n));
            links.ForEach(l => page.GraphSource.AddLink(l));
         };

         Action<object> removeDataCommand = x =>
         {
            links.ForEach(l => page.GraphSource.RemoveLink(l));
            nodes.ForEach(n => page.GraphSource.RemoveItem(n));
         };

         if (undoable)
         {
            // The command runs through the diagram's undo service, so an undo calls
            // removeDataCommand.
            var undoableCommand = new UndoableDelegateCommand("addDeserializedDataCommand", addDataCommand, removeDataCommand, null);
            diagram.UndoRedoService.ExecuteCommand(undoableCommand, null);
         }
         else
         {
            // Direct add with no undo entry, used when a page is loaded.
            addDataCommand(null);
         }
      }

      private static void Diagram_ShapeDeserialized(object sender, ShapeSerializationRoutedEventArgs e)
      {
         // We need to store the deserialized blocks early since we will reuse this data to make a clone.
         var diagram = sender as BlockDiagram;
         if (diagram != null)
         {
            var page = diagram.DataContext as PageBase;

            if (deserializedShapes.TryGetValue(diagram, out List<IShape> shapes))
            {
               // A missing or unparsable BlockId leaves blockId at 0, because TryParse sets 0 when
               // it fails.
               var blockIdString = e.SerializationInfo["BlockId"];

               int.TryParse(blockIdString?.ToString(), out int blockId);

               // The view model decides whether this ID is the output block of the subroutine
               // being handled.
               var isSubroutineOutputBlock = GetProgrammingViewModel().IsSubroutineOutputBlock(blockId);

               // Must have a block matching the Output Block Id for this file
               if (blockId < 0 && !isSubroutineOutputBlock && page is SubroutinePage)
               {
                  // For example, a block with ID -3 arriving in a SubroutinePage that is not its
                  // output block raises the nested-subroutine popup and is not captured.
                  GetProgrammingViewModel().MainWindowViewModel.ShowNotificationPopup(NotificationPopupType.SubroutinesWithinSubroutines);
                  return;
               }

               // Don't add the block if there is no page or if it is a subroutine output block and we already have blocks added.
               bool removeBlock = page == null || (isSubroutineOutputBlock && page.BlocksAdded);

               if (!removeBlock)
               {
                  // Add the shape to the collection until we have deserialized all the children and the connection information.
                  shapes?.Add(e.Shape);
               }
            }
         }
      }

      private static void Diagram_ConnectionDeserialized(object sender, ConnectionSerializationRoutedEventArgs e)
      {
         var diagram = sender as BlockDiagram;

         if (diagram != null && deserializedConnections.TryGetValue(diagram, out var connections))
         {
            // Routing is turned off so the captured connection keeps its deserialized points,
            // which BlockDiagram_OnLoaded later compares and copies.
            e.Connection.Route = false;
            connections?.Add(e.Connection);
         }
      }

      /// <summary>
      /// Occurs when the Radiagram SelectionChanged event is fired.
      /// </summary>
      /// <param name="sender">The source of the event.</param>
      /// <param name="e">The <see cref="System.Windows.Controls.SelectionChangedEventArgs" /> instance containing the event data.</param>
      private void RadDiagram_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
      {
         // Keeps the page's selection state in step with the diagram.
         var page = ((BlockDiagram)sender)?.DataContext as PageBase;

         if (page != null)
         {
            BlockModel suitableItem = null;

            // The first BlockModel among the added items becomes the candidate; comment edit mode
            // turns on only when exactly one item was added.
            foreach (object item in e.AddedItems)
            {
               if (item is BlockModel model)
               {
                  suitableItem = model;

                  if (e.AddedItems.Count == 1)
                  {
                     model.UserCommentEditMode = true;
                  }
                  break;
               }
            }

            foreach (object item in e.RemovedItems)
            {
               // Blocks leaving the selection always leave comment edit mode.
               if (item is BlockModel model)
               {
                  model.UserCommentEditMode = false;
               }
            }

            page.IsItemSelected = ((BlockDiagram)sender).SelectedItems.Any();
            // When no block was added, SelectedBlock falls back to the first BlockModel still
            // selected, or to null.
            page.SelectedBlock = suitableItem ?? ((BlockDiagram)sender).SelectedItems.OfType<BlockModel>().FirstOrDefault();
         }
      }

      private void ProgrammingViewModel_ActivePageChanged(object sender, EventArgs e)
      {
         // Deferred to Loaded priority so the new page's container and diagram exist before the
         // lookup runs.
         this.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, (Action)(() => this.UpdateActiveBlockDiagram()));
      }

      private void UpdateActiveBlockDiagram()
      {
         var vm = GetProgrammingViewModel();
         if (vm != null)
         {
            // Stores the diagram of the now-active page in the view model.
            vm.ActiveBlockDiagram = GetActiveDiagram();
            if (vm.ActiveBlockDiagram != null)
            {
               // Removing before adding keeps exactly one subscription when the same diagram
               // becomes active again.
               vm.ActiveBlockDiagram.LastBlockOfTypeDeleted -= vm.ProgrammingViewModel_LastBlockOfTypeDeleted;
               vm.ActiveBlockDiagram.LastBlockOfTypeDeleted += vm.ProgrammingViewModel_LastBlockOfTypeDeleted;

               // The saved snap-to-items setting is applied every time a diagram becomes active.
               vm.ActiveBlockDiagram.IsSnapToItemsEnabled = Properties.Settings.Default.SnapToItemsEnabled;
            }
         }
      }

      // Moves the focus back when Return is pressed in a text box.
      private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
      {
         // The event is not marked handled, so the Return key still reaches the text box.
         if (e.Key == Key.Return)
         {
            (sender as TextBox)?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
         }
      }
      #endregion DiagramEvent Handelers

      #region MouseOver coordinates
      private void RadDiagram_MouseMove(object sender, MouseEventArgs e)
      {
         // Get the mouse position within the Raddiagram
         var bd = (BlockDiagram)sender;
         // GetTransformedPoint maps the position to diagram coordinates. The "0" format shows no
         // decimals, so 123.6 appears as 124.
         var p = e.GetPosition(bd);

         // Mouse position must be translated to respect current scaling factor of RadDiagram zoom
         p = bd.GetTransformedPoint(p);

         // Latest mouse position will display on the mouse position indicator
         this.MousePositionTextBlock.Text = $"{CultureManager.GetLocalizedString("StatusBar_Position")}: {p.X:0}, {p.Y:0}";
      }

      /// <summary>
      /// Zooming with the wheel changes the scale under a still mouse, so the readout is recomputed
      /// through the same logic; MouseWheelEventArgs is a MouseEventArgs.
      /// </summary>
      private void RadDiagram_MouseWheel(object sender, MouseWheelEventArgs e)
      {
         // Get the mouse position within the program editor 
         this.RadDiagram_MouseMove(sender, e);
      }

      // Show the mouse position indicator when the mouse enters the program editor
      private void RadDiagram_MouseEnter(object sender, MouseEventArgs e)
      {
         // Made visible here because RadDiagram_MouseLeave collapses it.
         this.MousePositionTextBlock.Visibility = Visibility.Visible;
      }

      // Collapse the mouse position indicator when the mouse exits the program editor
      private void RadDiagram_MouseLeave(object sender, MouseEventArgs e)
      {
         this.MousePositionTextBlock.Visibility = Visibility.Collapsed;
      }
      #endregion

      #region edit menus
      private void RadDiagram_RightClick(object sender, MouseButtonEventArgs e)
      {
         // ContextMenuOpened is true only when the page has a selected block; otherwise it is
         // reset to false.
         var page = ((BlockDiagram)sender)?.DataContext as PageBase;

         if (page?.SelectedBlock != null)
         {
            page.ContextMenuOpened = true;
         }
         else
         {
            if (page != null)
            {
               page.ContextMenuOpened = false;
            }
         }
      }

      private void ContextMenuService_OnContextMenuOpening(object sender, ContextMenuEventArgs e)
      {
      }

      private static void Duplicate(object sender, ExecutedRoutedEventArgs e)
      {
         // Duplicate sends Copy to the sender and Paste to the active diagram through the routed
         // commands, then clears the selection of the newly active diagram.
         if (e.Command == DiagramCommands.Duplicate)
         {
            var activeBlockDiagram = GetActiveDiagram();

            DiagramCommands.Copy.Execute(null, (IInputElement)sender);
            DiagramCommands.Paste.Execute(null, activeBlockDiagram);
            ((SelectionService)GetActiveDiagram().ServiceLocator.GetService<ISelectionService<IDiagramItem>>()).ClearSelection();
         }
      }

      private static void New(object sender, ExecutedRoutedEventArgs e)
      {
      }

      private void ImageButton_Click(object sender, RoutedEventArgs e)
      {
         // The page menu is refreshed first, with null event arguments, and then the button's
         // context menu is opened in code.
         var btn = (ImageButton)sender;

         // Update the page selection menu before the context menu is opened.
         ImageButton_ContextMenuOpening(sender, null);
         btn.ContextMenu.IsOpen = true;
      }

      private void ImageButton_ContextMenuOpening(object sender, ContextMenuEventArgs e)
      {
         var programmingViewModel = GetProgrammingViewModel();
         // Does nothing when no programming screen is registered.
         programmingViewModel?.UpdatePageSelectionMenu();
      }

      #endregion context menu

      private void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
      {
         // The tree's newly selected item becomes SelectedItemHelper's content; it is null when
         // the selection is cleared.
         SelectedItemHelper.Content = e.NewValue;
      }

      private void OnListBoxItemContainerFocused(object sender, KeyboardFocusChangedEventArgs e)
      {
      }

      private void OnListBoxItemContainerLostFocus(object sender, RoutedEventArgs e)
      {
         return;
      }
   }
}
