// Stand-in for the commercial diagram controls: the diagram's core interfaces and services.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Telerik.Windows.Diagrams.Core
{
	/// <summary>
	/// An undoable diagram command.
	/// </summary>
	public interface ICommand
	{
		string Name { get; }

		void Execute();

		void Undo();
	}

	public interface IDiagramItem
	{
		string Id { get; }

		object Content { get; set; }
	}

	public interface IShape : IDiagramItem
	{
		Point Position { get; set; }
	}

	public interface IConnector
	{
		string Name { get; }

		IShape Shape { get; set; }
	}

	public interface IConnection : IDiagramItem
	{
		IShape Source { get; set; }

		IShape Target { get; set; }

		IConnector SourceConnectorResult { get; set; }

		IConnector TargetConnectorResult { get; set; }

		Point StartPoint { get; set; }

		Point EndPoint { get; set; }

		IList<Point> ConnectionPoints { get; }

		bool Route { get; set; }
	}

	/// <summary>
	/// A link of a graph source: its source and target nodes.
	/// </summary>
	public interface ILink
	{
		object Source { get; }

		object Target { get; }
	}

	public interface ISelectionService<T>
	{
		IEnumerable<T> SelectedItems { get; }

		void SelectItems(IEnumerable<T> items, bool addToExistingSelection);
	}

	public interface IUndoRedoService
	{
		/// <summary>
		/// The done commands, newest first.
		/// </summary>
		IEnumerable<ICommand> UndoStack { get; }

		/// <summary>
		/// The undone commands, newest first.
		/// </summary>
		IEnumerable<ICommand> RedoStack { get; }

		void ExecuteCommand(ICommand command, object state = null);

		void Undo();

		void Redo();

		void RemoveCommand(ICommand command);
	}

	/// <summary>
	/// The values saved with a diagram item; a missing key reads as null.
	/// </summary>
	public class SerializationInfo : Dictionary<string, object>
	{
		public new object this[string key]
		{
			get => TryGetValue(key, out object value) ? value : null;
			set => base[key] = value;
		}
	}

	/// <summary>
	/// Marks saved diagram XML: the root carries this type's full name, by which copied text is known as diagram data.
	/// </summary>
	public static class DiagramMetadata
	{
	}

	/// <summary>
	/// Sizes used by connecting; the stand-in does no hit-testing with them.
	/// </summary>
	public static class DiagramConstants
	{
		public static int ConnectorActivationRadius { get; set; } = 20;

		public static int ConnectorHitTestRadius { get; set; } = 20;
	}

	/// <summary>
	/// A command made of an execute and an undo action, both called with the given parameter.
	/// </summary>
	public class UndoableDelegateCommand : ICommand
	{
		private readonly Action<object> execute;
		private readonly Action<object> undo;
		private readonly object parameter;

		public UndoableDelegateCommand(string name, Action<object> execute, Action<object> undo, object parameter)
		{
			Name = name;
			this.execute = execute;
			this.undo = undo;
			this.parameter = parameter;
		}

		public string Name { get; }

		public void Execute() => execute(parameter);

		public void Undo() => undo(parameter);
	}

	/// <summary>
	/// Two command stacks; every execute, undo and redo is reported to the owner.
	/// </summary>
	public class UndoRedoService : IUndoRedoService
	{
		private readonly List<ICommand> undoStack = new List<ICommand>();
		private readonly List<ICommand> redoStack = new List<ICommand>();
		private readonly Action<ICommand> done;

		public UndoRedoService(Action<ICommand> done)
		{
			this.done = done;
		}

		public IEnumerable<ICommand> UndoStack => undoStack;

		public IEnumerable<ICommand> RedoStack => redoStack;

		/// <summary>
		/// Executes the command and puts it on the undo stack; the state is not used by the stand-in.
		/// </summary>
		public void ExecuteCommand(ICommand command, object state = null)
		{
			command.Execute();
			undoStack.Insert(0, command);
			redoStack.Clear();
			done?.Invoke(command);
		}

		public void Undo() => Move(undoStack, redoStack, true);

		public void Redo() => Move(redoStack, undoStack, false);

		public void RemoveCommand(ICommand command)
		{
			undoStack.Remove(command);
			redoStack.Remove(command);
		}

		private void Move(List<ICommand> from, List<ICommand> to, bool undo)
		{
			if (from.Count == 0)
			{
				return;
			}

			ICommand command = from[0];
			from.RemoveAt(0);
			if (undo)
			{
				command.Undo();
			}
			else
			{
				command.Execute();
			}

			to.Insert(0, command);
			done?.Invoke(command);
		}
	}

	/// <summary>
	/// The selected diagram items; changes are reported to the owner as (removed, added).
	/// </summary>
	public class SelectionService : ISelectionService<IDiagramItem>
	{
		private readonly List<IDiagramItem> selected = new List<IDiagramItem>();
		private readonly Action<IList, IList> changed;

		public SelectionService(Action<IList, IList> changed)
		{
			this.changed = changed;
		}

		public IEnumerable<IDiagramItem> SelectedItems => selected;

		public void SelectItems(IEnumerable<IDiagramItem> items, bool addToExistingSelection)
		{
			var next = (addToExistingSelection ? selected.Concat(items) : items).Distinct().ToList();
			var removed = selected.Except(next).ToList();
			var added = next.Except(selected).ToList();
			selected.Clear();
			selected.AddRange(next);
			if (removed.Count + added.Count > 0)
			{
				changed?.Invoke(removed, added);
			}
		}

		public void ClearSelection() => SelectItems(Enumerable.Empty<IDiagramItem>(), false);
	}

	/// <summary>
	/// The diagram's services by type.
	/// </summary>
	public class ServiceLocator
	{
		private readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

		public void Register<T>(T service) => services[typeof(T)] = service;

		public T GetService<T>() => services.TryGetValue(typeof(T), out object service) ? (T)service : default(T);
	}

	/// <summary>
	/// Snapping while dragging; the stand-in draws no snap lines.
	/// </summary>
	public class SnapService
	{
		/// <summary>
		/// Removes the snap lines of a drag; there are none to remove in the stand-in.
		/// </summary>
		public void ClearSnap()
		{
		}
	}
}
