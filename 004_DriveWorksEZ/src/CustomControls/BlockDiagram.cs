using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DriveWorksEZ.Base;
using DriveWorksEZ.Enums;
using DriveWorksEZ.Models;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Diagrams;
using Telerik.Windows.Controls.Diagrams.Extensions.ViewModels;
using Telerik.Windows.Diagrams.Core;

namespace DriveWorksEZ.CustomControls
{
    /// <summary>
    /// A page's diagram: shows the page's blocks, comments and links, and makes the user's edits undoable commands
    /// (drop a block, connect two ports, insert a comment, delete, distribute, copy and paste through the clipboard).
    /// </summary>
    public class BlockDiagram : RadDiagram
    {
        public static readonly DependencyProperty ActiveToolProperty = DependencyProperty.Register(nameof(ActiveTool), typeof(ActiveTool), typeof(BlockDiagram),
            new PropertyMetadata(ActiveTool.Default, (d, e) => ((BlockDiagram)d).Cursor = (ActiveTool)e.NewValue == ActiveTool.Pan ? DiagramCursors.Panning : null));

        /// <summary>
        /// How far pasted items lie from the copied ones.
        /// </summary>
        private static readonly Vector PasteOffset = new Vector(20, 20);

        private BlockConnector connectionStart;

        public BlockDiagram()
        {
            AllowDrop = true;
            Shapes.CollectionChanged += OnShapesChanged;
        }

        /// <summary>
        /// Raised with the last block of a template removed from the project.
        /// </summary>
        public event EventHandler<BlockModel> LastBlockOfTypeDeleted;

        /// <summary>
        /// Raised when the text of a comment on the diagram changes.
        /// </summary>
        public event PropertyChangedEventHandler CommentChanged;

        /// <summary>
        /// What a click does: select and connect, pan, or insert a comment.
        /// </summary>
        public ActiveTool ActiveTool
        {
            get { return (ActiveTool)GetValue(ActiveToolProperty); }
            set { SetValue(ActiveToolProperty, value); }
        }

        /// <summary>
        /// The block being dragged from the palette: added to the page when the drag enters the diagram, kept when
        /// dropped (then null again).
        /// </summary>
        public BlockModel DraggedBlockModel { get; set; }

        /// <summary>
        /// What the drag shows.
        /// </summary>
        public ContentControl DragVisual { get; set; }

        /// <summary>
        /// Where in the dragged item the drag started; the dropped block keeps that point under the mouse.
        /// </summary>
        public Point DragPosition { get; set; }

        /// <summary>
        /// Spaces the selected shapes evenly between the leftmost and the rightmost.
        /// </summary>
        public EventHandler DistributeHorizontallyClicked => (sender, e) => Distribute(true);

        /// <summary>
        /// Spaces the selected shapes evenly between the topmost and the bottommost.
        /// </summary>
        public EventHandler DistributeVerticallyClicked => (sender, e) => Distribute(false);

        private BlocksGraphSource Source => GraphSource as BlocksGraphSource;

        private ISelectionService<IDiagramItem> Selection => ServiceLocator.GetService<ISelectionService<IDiagramItem>>();

        /// <summary>
        /// Puts the selected shapes, with the connections between them, on the clipboard as diagram XML.
        /// </summary>
        public void CustomCopy()
        {
            var shapes = Selection.SelectedItems.OfType<IShape>().ToList();
            var connections = Connections.Where(c => shapes.Contains(c.Source) && shapes.Contains(c.Target)).ToList();
            Clipboard.SetText(Serialize(shapes, connections));
        }

        public void CustomCut()
        {
            CustomCopy();
            Delete();
        }

        /// <summary>
        /// Loads the clipboard's diagram XML, the shapes moved a step from the copied ones, and records the paste as one
        /// command; whoever handles ShapeDeserialized and ConnectionDeserialized adds the loaded items to the page.
        /// </summary>
        public void CustomPaste()
        {
            EventHandler<ShapeSerializationRoutedEventArgs> offset = (sender, e) => e.Shape.Position += PasteOffset;
            ShapeDeserialized += offset;
            try
            {
                Load(Clipboard.GetText());
            }
            finally
            {
                ShapeDeserialized -= offset;
            }

            UndoRedoService.ExecuteCommand(new UndoableDelegateCommand("Paste", _ => DeselectAll(), _ => DeselectAll(), null));
        }

        /// <summary>
        /// Removes the selected items and the links of the selected blocks as one command, and reports each template
        /// whose last block in the project went.
        /// </summary>
        public void Delete()
        {
            var source = Source;
            var selected = Selection.SelectedItems.ToList();
            var shapes = selected.OfType<IShape>().ToList();
            var nodes = shapes.Select(s => s.Content).OfType<NodeViewModelBase>().ToList();
            var links = Connections.Where(c => selected.Contains(c) || shapes.Contains(c.Source) || shapes.Contains(c.Target))
                .Select(c => c.Content).OfType<BlockLinkModel>().ToList();
            if (source == null || nodes.Count + links.Count == 0)
            {
                return;
            }

            UndoRedoService.ExecuteCommand(new StackDeleteCommand(source, nodes, links));

            foreach (var block in nodes.OfType<BlockModel>().GroupBy(b => b.TemplateBlock).Select(g => g.First()).ToList())
            {
                if (!source.IsTemplateInUse(block.TemplateBlock))
                {
                    LastBlockOfTypeDeleted?.Invoke(this, block);
                }
            }
        }

        /// <summary>
        /// Lets the connections of the selected shapes route again from their moved ends.
        /// </summary>
        public void RedrawSelectedConnections()
        {
            var shapes = Selection.SelectedItems.OfType<IShape>().ToList();
            foreach (var connection in Connections.Where(c => shapes.Contains(c.Source) || shapes.Contains(c.Target)))
            {
                connection.ConnectionPoints.Clear();
                connection.Route = true;
            }
        }

        /// <summary>
        /// Selects the items showing the given contents and every connection of the selected shapes.
        /// </summary>
        public void SelectBlocksAndAssociatedConnections(IEnumerable<object> selection)
        {
            var items = selection.ToList();
            var shapes = Shapes.Where(s => items.Contains(s) || items.Contains(s.Content)).ToList();
            var connections = Connections.Where(c => items.Contains(c) || items.Contains(c.Content) || shapes.Contains(c.Source) || shapes.Contains(c.Target));
            Selection.SelectItems(shapes.Cast<IDiagramItem>().Concat(connections).ToList(), false);
        }

        protected override RadDiagramShape GetShapeContainerForItemOverride(object item)
        {
            return item is CommentModel ? new CommentShape() : new BlockShape();
        }

        protected override RadDiagramConnection GetConnectionContainerForItemOverride(object item)
        {
            return new BlockConnection();
        }

        /// <summary>
        /// Also attaches a link's connection to the connectors of the link's ports.
        /// </summary>
        protected override void PrepareContainerForItemOverride(IDiagramItem container, object item)
        {
            base.PrepareContainerForItemOverride(container, item);
            if (container is IConnection connection && item is BlockLinkModel link)
            {
                connection.SourceConnectorResult = GetConnector(connection.Source, link.SourcePort);
                connection.TargetConnectorResult = GetConnector(connection.Target, link.TargetPort);
            }
        }

        /// <summary>
        /// A template dragged in from the palette becomes a block on the page, undoably.
        /// </summary>
        protected override void OnDragEnter(DragEventArgs e)
        {
            base.OnDragEnter(e);
            var templateBlock = e.Data.GetFormats().Select(e.Data.GetData).OfType<TemplateBlock>().FirstOrDefault();
            if (templateBlock != null && DraggedBlockModel == null && Source != null)
            {
                DraggedBlockModel = Source.CreateBlockFromTemplate(templateBlock, GetDropPoint(e));
                UndoRedoService.ExecuteCommand(new StackBlockCommand(Source, templateBlock, DraggedBlockModel));
            }
        }

        protected override void OnDragOver(DragEventArgs e)
        {
            base.OnDragOver(e);
            if (DraggedBlockModel != null)
            {
                DraggedBlockModel.Position = GetDropPoint(e);
                e.Effects = DragDropEffects.Copy;
                e.Handled = true;
            }
        }

        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);
            if (DraggedBlockModel != null)
            {
                DraggedBlockModel.Position = GetDropPoint(e);
                DraggedBlockModel = null;
                DragVisual = null;
                DragPosition = new Point();
                e.Handled = true;
            }
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            connectionStart = ActiveTool == ActiveTool.Default ? FindConnector(e.OriginalSource as DependencyObject) : null;
        }

        /// <summary>
        /// Connects the connector the press began on to the one under the mouse, or inserts a comment with the text tool.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);
            var start = connectionStart;
            connectionStart = null;
            var source = Source;
            if (source == null)
            {
                return;
            }

            if (ActiveTool == ActiveTool.Text)
            {
                var comment = new CommentModel { Content = string.Empty, Position = GetTransformedPoint(e.GetPosition(this)) };
                UndoRedoService.ExecuteCommand(new UndoableDelegateCommand("InsertText", _ => source.AddNode(comment), _ => source.RemoveItem(comment), null));
                return;
            }

            var end = FindConnector(e.OriginalSource as DependencyObject);
            if (start != null && end != null)
            {
                Connect(source, start, end);
            }
        }

        /// <summary>
        /// Links an output port to an input port of another block when both carry the same kind of value (logical or
        /// numeric) and the input has no link yet.
        /// </summary>
        private void Connect(BlocksGraphSource source, BlockConnector first, BlockConnector second)
        {
            var output = first.Port?.Type.IsOutputPort() == true ? first : second;
            var input = output == first ? second : first;
            var outputPort = output.Port;
            var inputPort = input.Port;
            if (outputPort == null || inputPort == null || !outputPort.Type.IsOutputPort() || !inputPort.Type.IsInputPort() || output.Shape == input.Shape
                || IsLogical(outputPort.Type) != IsLogical(inputPort.Type))
            {
                return;
            }

            var target = (BlockModel)input.Shape.Content;
            if (source.InternalLinks.Any(l => l.Target == target && l.TargetPort == inputPort))
            {
                return;
            }

            var link = new BlockLinkModel((BlockModel)output.Shape.Content, target, outputPort.Id, inputPort.Id);
            UndoRedoService.ExecuteCommand(new StackConnectionCommand(source, link));
        }

        private static bool IsLogical(PortType type)
        {
            return type == PortType.DigitalInput || type == PortType.DigitalOutput;
        }

        private static BlockConnector FindConnector(DependencyObject element)
        {
            while (element != null && !(element is BlockConnector))
            {
                element = element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
            }
            return (BlockConnector)element;
        }

        private static IConnector GetConnector(IShape shape, IPort port)
        {
            return (shape as RadDiagramShape)?.Connectors.OfType<BlockConnector>().FirstOrDefault(c => c.PortId == port?.Id);
        }

        private Point GetDropPoint(DragEventArgs e)
        {
            return GetTransformedPoint(e.GetPosition(this)) - (Vector)DragPosition;
        }

        /// <summary>
        /// Moves the selected shapes (three or more) to equal steps between the outermost two, as one command.
        /// </summary>
        private void Distribute(bool horizontally)
        {
            var shapes = Selection.SelectedItems.OfType<IShape>().OrderBy(s => horizontally ? s.Position.X : s.Position.Y).ToList();
            if (shapes.Count < 3)
            {
                return;
            }

            var first = horizontally ? shapes[0].Position.X : shapes[0].Position.Y;
            var step = ((horizontally ? shapes[shapes.Count - 1].Position.X : shapes[shapes.Count - 1].Position.Y) - first) / (shapes.Count - 1);
            var moves = shapes.Select((s, i) => (Shape: s, From: s.Position,
                To: horizontally ? new Point(first + i * step, s.Position.Y) : new Point(s.Position.X, first + i * step))).ToList();
            UndoRedoService.ExecuteCommand(new UndoableDelegateCommand("Distribute",
                _ => moves.ForEach(m => m.Shape.Position = m.To),
                _ => moves.ForEach(m => m.Shape.Position = m.From), null));
        }

        /// <summary>
        /// Follows the text of the comments on the diagram.
        /// </summary>
        private void OnShapesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (var comment in (e.OldItems ?? new List<IShape>()).OfType<CommentShape>().Select(s => s.Content).OfType<CommentModel>())
            {
                comment.PropertyChanged -= OnCommentPropertyChanged;
            }
            foreach (var comment in (e.NewItems ?? new List<IShape>()).OfType<CommentShape>().Select(s => s.Content).OfType<CommentModel>())
            {
                comment.PropertyChanged += OnCommentPropertyChanged;
            }
        }

        private void OnCommentPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(CommentModel.Content))
            {
                CommentChanged?.Invoke(sender, e);
            }
        }
    }
}
