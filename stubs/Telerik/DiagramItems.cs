// Stand-in for the commercial diagram and docking controls: the diagram's items (not drawn) and the dock panel.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Diagrams.Core;

namespace Telerik.Windows.Controls
{
	public abstract class RadDiagramItem : ContentControl, IDiagramItem
	{
		public string Id { get; } = Guid.NewGuid().ToString("N");
	}

	public class RadDiagramShape : RadDiagramItem, IShape
	{
		public static readonly DependencyProperty PositionProperty = DependencyProperty.Register(nameof(Position), typeof(Point), typeof(RadDiagramShape));

		public RadDiagramShape()
		{
			Connectors.CollectionChanged += (sender, e) =>
			{
				foreach (IConnector connector in e.NewItems ?? new List<IConnector>())
				{
					connector.Shape = this;
				}
			};
		}

		public Point Position
		{
			get => (Point)GetValue(PositionProperty);
			set => SetValue(PositionProperty, value);
		}

		/// <summary>
		/// The shape's connectors; each one added gets this shape as its Shape.
		/// </summary>
		public ObservableCollection<IConnector> Connectors { get; } = new ObservableCollection<IConnector>();
	}

	public class RadDiagramConnection : RadDiagramItem, IConnection
	{
		public IShape Source { get; set; }

		public IShape Target { get; set; }

		public IConnector SourceConnectorResult { get; set; }

		public IConnector TargetConnectorResult { get; set; }

		public Point StartPoint { get; set; }

		public Point EndPoint { get; set; }

		public IList<Point> ConnectionPoints { get; } = new List<Point>();

		public bool Route { get; set; } = true;
	}

	/// <summary>
	/// A named point of a shape that connections attach to.
	/// </summary>
	public class RadDiagramConnector : Control, IConnector
	{
		public IShape Shape { get; set; }
	}

	public class DockPanel : System.Windows.Controls.DockPanel
	{
	}
}

namespace Telerik.Windows.Controls.Layouts
{
	/// <summary>
	/// The program imports this namespace and uses nothing of it.
	/// </summary>
	internal static class NamespaceMarker
	{
	}
}

namespace Telerik.Windows.Controls.GridView
{
	/// <summary>
	/// The program imports this namespace and uses nothing of it.
	/// </summary>
	internal static class NamespaceMarker
	{
	}
}
