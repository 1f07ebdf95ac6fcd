// Stand-in for the commercial diagram control: it keeps shapes, connections, selection, undo/redo and
// saves/loads them as XML; it draws nothing and does no hit-testing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;
using System.Xml.Linq;
using Telerik.Windows.Controls.Diagrams;
using Telerik.Windows.Controls.Diagrams.Extensions.ViewModels;
using Telerik.Windows.Diagrams.Core;

namespace Telerik.Windows.Controls
{
	/// <summary>
	/// A diagram showing the nodes and links of its GraphSource as shapes and connections.
	/// </summary>
	public class RadDiagram : Control
	{
		public static readonly DependencyProperty GraphSourceProperty = Register<object>(nameof(GraphSource), null, (d, e) => ((RadDiagram)d).OnGraphSourceChanged(e.OldValue as IGraphSource));
		/// <summary>
		/// Zoom is stored as set, with no limits, in this stub; Telerik's RadDiagram keeps it
		/// between its minimum and maximum zoom.
		/// </summary>
		public static readonly DependencyProperty ZoomProperty = Register(nameof(Zoom), 1.0);
		/// <summary>
		/// No snapping happens in this stub whatever this flag says; Telerik's RadDiagram snaps
		/// dragged shapes to nearby items when it is true.
		/// </summary>
		public static readonly DependencyProperty IsSnapToItemsEnabledProperty = Register(nameof(IsSnapToItemsEnabled), true);
		/// <summary>
		/// The Allow flags are only stored here: Undo, Redo and every other action of this stub run
		/// whatever they say, while Telerik's RadDiagram blocks the matching action when its flag
		/// is false.
		/// </summary>
		public static readonly DependencyProperty AllowCopyProperty = Register(nameof(AllowCopy), true);
		public static readonly DependencyProperty AllowCutProperty = Register(nameof(AllowCut), true);
		public static readonly DependencyProperty AllowPasteProperty = Register(nameof(AllowPaste), true);
		public static readonly DependencyProperty AllowUndoProperty = Register(nameof(AllowUndo), true);
		public static readonly DependencyProperty AllowRedoProperty = Register(nameof(AllowRedo), true);
		public static readonly DependencyProperty AllowDeleteProperty = Register(nameof(AllowDelete), true);

		public static readonly RoutedEvent SelectionChangedEvent = EventManager.RegisterRoutedEvent(nameof(SelectionChanged), RoutingStrategy.Bubble, typeof(SelectionChangedEventHandler), typeof(RadDiagram));
		public static readonly RoutedEvent CommandExecutedEvent = Event<CommandRoutedEventArgs>(nameof(CommandExecuted));
		public static readonly RoutedEvent ShapeDeserializedEvent = Event<ShapeSerializationRoutedEventArgs>(nameof(ShapeDeserialized));
		public static readonly RoutedEvent ConnectionDeserializedEvent = Event<ConnectionSerializationRoutedEventArgs>(nameof(ConnectionDeserialized));

		private const double SmallNudge = 1;
		private const double LargeNudge = 10;
		private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;
		private readonly SelectionService selection;

		static RadDiagram()
		{
			CommandManager.RegisterClassCommandBinding(typeof(RadDiagram), new CommandBinding(DiagramCommands.Nudge, (sender, e) => ((RadDiagram)sender).Nudge(e.Parameter as string)));
		}

		public RadDiagram()
		{
			selection = new SelectionService(OnSelectionChanged);
			UndoRedoService = new UndoRedoService(command => RaiseEvent(new CommandRoutedEventArgs(CommandExecutedEvent, command)));
			// Only the selection service is registered, so GetService for any other type gives
			// null here, unlike Telerik's diagram, which registers its own dragging, resizing and
			// other services.
			ServiceLocator.Register<ISelectionService<IDiagramItem>>(selection);
		}

		public event SelectionChangedEventHandler SelectionChanged { add => AddHandler(SelectionChangedEvent, value); remove => RemoveHandler(SelectionChangedEvent, value); }

		/// <summary>
		/// Raised after a command was executed, undone or redone.
		/// </summary>
		public event EventHandler<CommandRoutedEventArgs> CommandExecuted { add => AddHandler(CommandExecutedEvent, value); remove => RemoveHandler(CommandExecutedEvent, value); }

		public event EventHandler<ShapeSerializationRoutedEventArgs> ShapeDeserialized { add => AddHandler(ShapeDeserializedEvent, value); remove => RemoveHandler(ShapeDeserializedEvent, value); }

		public event EventHandler<ConnectionSerializationRoutedEventArgs> ConnectionDeserialized { add => AddHandler(ConnectionDeserializedEvent, value); remove => RemoveHandler(ConnectionDeserializedEvent, value); }

		/// <summary>
		/// An ObservableGraphSourceBase whose nodes and links the diagram shows.
		/// </summary>
		public object GraphSource { get => GetValue(GraphSourceProperty); set => SetValue(GraphSourceProperty, value); }

		public double Zoom { get => (double)GetValue(ZoomProperty); set => SetValue(ZoomProperty, value); }

		public bool IsSnapToItemsEnabled { get => (bool)GetValue(IsSnapToItemsEnabledProperty); set => SetValue(IsSnapToItemsEnabledProperty, value); }

		public bool AllowCopy { get => (bool)GetValue(AllowCopyProperty); set => SetValue(AllowCopyProperty, value); }

		public bool AllowCut { get => (bool)GetValue(AllowCutProperty); set => SetValue(AllowCutProperty, value); }

		public bool AllowPaste { get => (bool)GetValue(AllowPasteProperty); set => SetValue(AllowPasteProperty, value); }

		public bool AllowUndo { get => (bool)GetValue(AllowUndoProperty); set => SetValue(AllowUndoProperty, value); }

		public bool AllowRedo { get => (bool)GetValue(AllowRedoProperty); set => SetValue(AllowRedoProperty, value); }

		public bool AllowDelete { get => (bool)GetValue(AllowDeleteProperty); set => SetValue(AllowDeleteProperty, value); }

		public ObservableCollection<IShape> Shapes { get; } = new ObservableCollection<IShape>();

		public ObservableCollection<IConnection> Connections { get; } = new ObservableCollection<IConnection>();

		public IUndoRedoService UndoRedoService { get; }

		public ServiceLocator ServiceLocator { get; } = new ServiceLocator();

		public SnapService SnapService { get; } = new SnapService();

		/// <summary>
		/// The selected items' contents (the item itself when it has none).
		/// </summary>
		public IEnumerable<object> SelectedItems => selection.SelectedItems.Select(ContentOf);

		/// <summary>
		/// The first selected item's content; setting it selects only the item showing that content.
		/// </summary>
		public object SelectedItem
		{
			get => SelectedItems.FirstOrDefault();
			set => selection.SelectItems(AllItems.Where(i => i == value || (i.Content != null && i.Content == value)).Take(1), false);
		}

		private IGraphSource Source => GraphSource as IGraphSource;

		private IEnumerable<IDiagramItem> AllItems => Shapes.Cast<IDiagramItem>().Concat(Connections);

		public void Undo() => UndoRedoService.Undo();

		public void Redo() => UndoRedoService.Redo();

		public void SelectAll() => selection.SelectItems(AllItems, false);

		public void DeselectAll() => selection.ClearSelection();

		/// <summary>
		/// Sets the zoom and asks the item's shape to be brought into view.
		/// </summary>
		public void BringIntoView(object item, double zoom, bool animate)
		{
			// The animate argument is ignored here and the zoom changes at once, while Telerik's
			// RadDiagram can animate it.
			Zoom = zoom;
			(AllItems.FirstOrDefault(i => i == item || i.Content == item) as FrameworkElement)?.BringIntoView();
		}

		/// <summary>
		/// Turns a point on the control into a diagram point.
		/// </summary>
		public Point GetTransformedPoint(Point point) => new Point(point.X / Zoom, point.Y / Zoom);

		/// <summary>
		/// Saves all shapes and connections as XML.
		/// </summary>
		public string Save() => Serialize(Shapes, Connections);

		/// <summary>
		/// Saves the shapes and connections as XML, with what the graph source adds of each.
		/// </summary>
		protected string Serialize(IEnumerable<IShape> shapes, IEnumerable<IConnection> connections)
		{
			// This stub's own XML layout keeps only ids, positions, connection points and the
			// graph source's values; Telerik's Save also writes each item's own properties, such
			// as size.
			var root = new XElement("Diagram", new XAttribute("Type", typeof(DiagramMetadata).FullName));
			foreach (var shape in shapes)
			{
				var info = new SerializationInfo();
				Source?.SerializeNode(shape.Content, info);
				var element = Write("Shape", shape, info);
				element.SetAttributeValue("Position", shape.Position.ToString(Invariant));
				root.Add(element);
			}

			foreach (var connection in connections)
			{
				var info = new SerializationInfo();
				Source?.SerializeLink(connection.Content as ILink, info);
				var element = Write("Connection", connection, info);
				element.SetAttributeValue("Source", connection.Source?.Id);
				element.SetAttributeValue("Target", connection.Target?.Id);
				element.SetAttributeValue("SourceConnector", connection.SourceConnectorResult?.Name);
				element.SetAttributeValue("TargetConnector", connection.TargetConnectorResult?.Name);
				element.SetAttributeValue("StartPoint", connection.StartPoint.ToString(Invariant));
				element.SetAttributeValue("EndPoint", connection.EndPoint.ToString(Invariant));
				element.SetAttributeValue("Points", new PointCollection(connection.ConnectionPoints).ToString(Invariant));
				root.Add(element);
			}

			return new XDeclaration("1.0", "utf-8", null) + root.ToString();
		}

		/// <summary>
		/// Recreates saved shapes and connections: each node is made by the graph source, and ShapeDeserialized and
		/// ConnectionDeserialized hand out the items with their saved values. The items are not added to the
		/// diagram; adding their nodes and links to the graph source shows them.
		/// </summary>
		public void Load(string serializedDiagram)
		{
			var source = Source;
			var root = XDocument.Parse(serializedDiagram).Root;
			var shapes = new Dictionary<string, RadDiagramShape>();
			foreach (var element in root.Elements("Shape"))
			{
				var info = ReadInfo(element);
				var node = source?.DeserializeNode(info);
				var shape = GetShapeContainerForItemOverride(node);
				PrepareContainerForItemOverride(shape, node);
				shape.Position = Point.Parse((string)element.Attribute("Position"));
				shapes[(string)element.Attribute("Id")] = shape;
				RaiseEvent(new ShapeSerializationRoutedEventArgs(ShapeDeserializedEvent, shape, info));
			}

			foreach (var element in root.Elements("Connection"))
			{
				var info = ReadInfo(element);
				var connection = GetConnectionContainerForItemOverride(null);
				connection.Source = shapes.GetValueOrDefault((string)element.Attribute("Source") ?? string.Empty);
				connection.Target = shapes.GetValueOrDefault((string)element.Attribute("Target") ?? string.Empty);
				connection.SourceConnectorResult = (connection.Source as RadDiagramShape)?.Connectors.FirstOrDefault(c => c.Name == (string)element.Attribute("SourceConnector"));
				connection.TargetConnectorResult = (connection.Target as RadDiagramShape)?.Connectors.FirstOrDefault(c => c.Name == (string)element.Attribute("TargetConnector"));
				connection.StartPoint = Point.Parse((string)element.Attribute("StartPoint"));
				connection.EndPoint = Point.Parse((string)element.Attribute("EndPoint"));
				foreach (Point point in PointCollection.Parse((string)element.Attribute("Points")))
				{
					connection.ConnectionPoints.Add(point);
				}

				PrepareContainerForItemOverride(connection, source?.DeserializeLink(connection, info));
				RaiseEvent(new ConnectionSerializationRoutedEventArgs(ConnectionDeserializedEvent, connection, info));
			}
		}

		/// <summary>
		/// Makes the shape that shows a node.
		/// </summary>
		protected virtual RadDiagramShape GetShapeContainerForItemOverride(object item) => new RadDiagramShape();

		/// <summary>
		/// Makes the connection that shows a link.
		/// </summary>
		protected virtual RadDiagramConnection GetConnectionContainerForItemOverride(object item) => new RadDiagramConnection();

		/// <summary>
		/// Sets the item as the container's content and data context; a shape's position is bound two-way to its node's.
		/// A connection's Source and Target are set before this is called.
		/// </summary>
		protected virtual void PrepareContainerForItemOverride(IDiagramItem container, object item)
		{
			container.Content = item;
			((FrameworkElement)container).DataContext = item;
			if (container is RadDiagramShape shape && item is NodeViewModelBase)
			{
				shape.SetBinding(RadDiagramShape.PositionProperty, new Binding(nameof(NodeViewModelBase.Position)) { Source = item, Mode = BindingMode.TwoWay });
			}
		}

		private static DependencyProperty Register<T>(string name, T defaultValue, PropertyChangedCallback changed = null) =>
			DependencyProperty.Register(name, typeof(T), typeof(RadDiagram), new PropertyMetadata(defaultValue, changed));

		private static RoutedEvent Event<T>(string name) => EventManager.RegisterRoutedEvent(name, RoutingStrategy.Bubble, typeof(EventHandler<T>), typeof(RadDiagram));

		private static object ContentOf(IDiagramItem item) => item.Content ?? item;

		private static XElement Write(string name, IDiagramItem item, SerializationInfo info)
		{
			return new XElement(name, new XAttribute("Id", item.Id),
				new XElement("Info", info.Select(v => new XAttribute(XmlConvert.EncodeLocalName(v.Key), Convert.ToString(v.Value, Invariant)))));
		}

		private static SerializationInfo ReadInfo(XElement element)
		{
			var info = new SerializationInfo();
			foreach (var attribute in element.Element("Info")?.Attributes() ?? Enumerable.Empty<XAttribute>())
			{
				info[XmlConvert.DecodeName(attribute.Name.LocalName)] = attribute.Value;
			}

			return info;
		}

		private void OnGraphSourceChanged(IGraphSource oldSource)
		{
			if (oldSource != null)
			{
				((INotifyCollectionChanged)oldSource.Items).CollectionChanged -= OnGraphChanged;
				((INotifyCollectionChanged)oldSource.Links).CollectionChanged -= OnGraphChanged;
			}

			if (Source != null)
			{
				((INotifyCollectionChanged)Source.Items).CollectionChanged += OnGraphChanged;
				((INotifyCollectionChanged)Source.Links).CollectionChanged += OnGraphChanged;
			}

			OnGraphChanged(null, null);
		}

		/// <summary>
		/// Brings the shapes and connections in line with the graph source's nodes and links.
		/// </summary>
		private void OnGraphChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			var nodes = Source?.Items.Cast<object>().ToList() ?? new List<object>();
			var links = Source?.Links.ToList() ?? new List<ILink>();
			var nodeSet = new HashSet<object>(nodes);
			var linkSet = new HashSet<object>(links);
			foreach (var shape in Shapes.Where(s => !nodeSet.Contains(s.Content)).ToList())
			{
				Shapes.Remove(shape);
			}

			foreach (var connection in Connections.Where(c => !linkSet.Contains(c.Content)).ToList())
			{
				Connections.Remove(connection);
			}

			var shown = new HashSet<object>(Shapes.Select(s => s.Content));
			foreach (var node in nodes.Where(shown.Add).ToList())
			{
				var shape = GetShapeContainerForItemOverride(node);
				PrepareContainerForItemOverride(shape, node);
				Shapes.Add(shape);
			}

			shown = new HashSet<object>(Connections.Select(c => c.Content));
			foreach (var link in links.Where(shown.Add).ToList())
			{
				var connection = GetConnectionContainerForItemOverride(link);
				// The ends get no connectors or start and end points here, and nothing is routed;
				// Telerik's RadDiagram attaches and lays out the connection between the two
				// shapes.
				connection.Source = Shapes.FirstOrDefault(s => s.Content == link.Source);
				connection.Target = Shapes.FirstOrDefault(s => s.Content == link.Target);
				PrepareContainerForItemOverride(connection, link);
				Connections.Add(connection);
			}

			selection.SelectItems(selection.SelectedItems.Where(AllItems.Contains).ToList(), false);
		}

		private void OnSelectionChanged(IList removed, IList added)
		{
			RaiseEvent(new SelectionChangedEventArgs(SelectionChangedEvent, removed.Cast<IDiagramItem>().Select(ContentOf).ToList(), added.Cast<IDiagramItem>().Select(ContentOf).ToList()));
		}

		/// <summary>
		/// Moves the selected shapes a small or large step, undoably; the parameter is "Direction;Small|Large".
		/// </summary>
		private void Nudge(string parameter)
		{
			var parts = (parameter ?? string.Empty).Split(';');
			double step = parts.Length > 1 && parts[1] == "Large" ? LargeNudge : SmallNudge;
			var offset = parts[0] switch
			{
				"Left" => new Vector(-step, 0),
				"Right" => new Vector(step, 0),
				"Up" => new Vector(0, -step),
				"Down" => new Vector(0, step),
				_ => new Vector()
			};
			var shapes = selection.SelectedItems.OfType<IShape>().ToList();
			if (shapes.Count == 0 || offset.Length == 0)
			{
				return;
			}

			UndoRedoService.ExecuteCommand(new UndoableDelegateCommand("Nudge",
				_ => shapes.ForEach(s => s.Position += offset),
				_ => shapes.ForEach(s => s.Position -= offset), null));
		}
	}
}
