// Stand-in for the commercial diagram controls: the diagram's commands, cursors and event arguments.
using System.Windows;
using System.Windows.Input;
using Telerik.Windows.Diagrams.Core;
using ICommand = Telerik.Windows.Diagrams.Core.ICommand;

namespace Telerik.Windows.Controls.Diagrams
{
	public static class DiagramCommands
	{
		/// <summary>
		/// Only Nudge gets a binding on the stub RadDiagram, so the other commands here do nothing
		/// on it, whereas Telerik's RadDiagram carries out Copy, Cut, Paste and Duplicate itself.
		/// </summary>
		public static RoutedUICommand Save { get; } = Command("Save");

		public static RoutedUICommand Copy { get; } = Command("Copy");

		public static RoutedUICommand Cut { get; } = Command("Cut");

		public static RoutedUICommand Paste { get; } = Command("Paste");

		public static RoutedUICommand Duplicate { get; } = Command("Duplicate");

		public static RoutedUICommand CancelEdit { get; } = Command("CancelEdit");

		/// <summary>
		/// Moves the selected shapes; the parameter is "Left|Right|Up|Down;Small|Large".
		/// </summary>
		public static RoutedUICommand Nudge { get; } = Command("Nudge");

		private static RoutedUICommand Command(string name) => new RoutedUICommand(name, name, typeof(DiagramCommands));
	}

	public static class DiagramCursors
	{
		public static Cursor Panning { get; set; } = Cursors.Hand;
	}

	public class CommandRoutedEventArgs : RoutedEventArgs
	{
		public CommandRoutedEventArgs(RoutedEvent routedEvent, ICommand command) : base(routedEvent)
		{
			Command = command;
		}

		public ICommand Command { get; }
	}

	public class ShapeSerializationRoutedEventArgs : RoutedEventArgs
	{
		public ShapeSerializationRoutedEventArgs(RoutedEvent routedEvent, IShape shape, SerializationInfo info) : base(routedEvent)
		{
			Shape = shape;
			SerializationInfo = info;
		}

		public IShape Shape { get; }

		public SerializationInfo SerializationInfo { get; }
	}

	public class ConnectionSerializationRoutedEventArgs : RoutedEventArgs
	{
		public ConnectionSerializationRoutedEventArgs(RoutedEvent routedEvent, IConnection connection, SerializationInfo info) : base(routedEvent)
		{
			Connection = connection;
			SerializationInfo = info;
		}

		public IConnection Connection { get; }

		public SerializationInfo SerializationInfo { get; }
	}
}
