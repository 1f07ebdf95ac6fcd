// Stand-in for the commercial diagram controls: the view-model bases of a diagram's graph source.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using Telerik.Windows.Diagrams.Core;

namespace Telerik.Windows.Controls.Diagrams.Extensions.ViewModels
{
	/// <summary>
	/// What a diagram needs of its graph source, whatever the node and link types.
	/// </summary>
	internal interface IGraphSource
	{
		IEnumerable Items { get; }

		IEnumerable<ILink> Links { get; }

		void AddNode(object node);

		void AddLink(ILink link);

		void RemoveItem(object node);

		void RemoveLink(ILink link);

		void SerializeNode(object node, SerializationInfo info);

		object DeserializeNode(SerializationInfo info);

		void SerializeLink(ILink link, SerializationInfo info);

		ILink DeserializeLink(IConnection connection, SerializationInfo info);
	}

	public abstract class GraphItemViewModelBase : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged([CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
	}

	/// <summary>
	/// A node of a graph source; its diagram shape's position is bound to Position.
	/// </summary>
	public class NodeViewModelBase : GraphItemViewModelBase
	{
		private Point position;
		private object content;

		public Point Position
		{
			get => position;
			set
			{
				position = value;
				OnPropertyChanged();
			}
		}

		public object Content
		{
			get => content;
			set
			{
				content = value;
				OnPropertyChanged();
			}
		}
	}

	public class LinkViewModelBase<T> : GraphItemViewModelBase, ILink where T : NodeViewModelBase
	{
		public LinkViewModelBase(T source, T target)
		{
			Source = source;
			Target = target;
		}

		public T Source { get; }

		public T Target { get; }

		object ILink.Source => Source;

		object ILink.Target => Target;
	}

	/// <summary>
	/// Nodes and links a diagram shows; the diagram follows every change of the two collections.
	/// </summary>
	public abstract class ObservableGraphSourceBase<TNode, TLink> : IGraphSource where TNode : NodeViewModelBase where TLink : class, ILink
	{
		public ObservableCollection<TNode> InternalItems { get; } = new ObservableCollection<TNode>();

		public ObservableCollection<TLink> InternalLinks { get; } = new ObservableCollection<TLink>();

		public IEnumerable<TNode> Items => InternalItems;

		public IEnumerable<TLink> Links => InternalLinks;

		public virtual void AddNode(TNode node) => InternalItems.Add(node);

		public virtual void AddLink(TLink link) => InternalLinks.Add(link);

		public virtual bool RemoveItem(TNode node) => InternalItems.Remove(node);

		public virtual bool RemoveLink(TLink link) => InternalLinks.Remove(link);

		public virtual void Clear()
		{
			InternalLinks.Clear();
			InternalItems.Clear();
		}

		/// <summary>
		/// Adds the node's own values to what the diagram saves of its shape.
		/// </summary>
		public abstract void SerializeNode(TNode node, SerializationInfo info);

		/// <summary>
		/// Makes a node from the values saved of a shape (not yet added to this source).
		/// </summary>
		public abstract TNode DeserializeNode(SerializationInfo info);

		public abstract void SerializeLink(TLink link, SerializationInfo info);

		/// <summary>
		/// Makes a link for a loaded connection, whose ends and connectors are already set.
		/// </summary>
		public abstract TLink DeserializeLink(IConnection connection, SerializationInfo info);

		IEnumerable IGraphSource.Items => InternalItems;

		IEnumerable<ILink> IGraphSource.Links => InternalLinks;

		void IGraphSource.AddNode(object node) => AddNode((TNode)node);

		void IGraphSource.AddLink(ILink link) => AddLink((TLink)link);

		void IGraphSource.RemoveItem(object node) => RemoveItem((TNode)node);

		void IGraphSource.RemoveLink(ILink link) => RemoveLink((TLink)link);

		void IGraphSource.SerializeNode(object node, SerializationInfo info) => SerializeNode(node as TNode, info);

		object IGraphSource.DeserializeNode(SerializationInfo info) => DeserializeNode(info);

		void IGraphSource.SerializeLink(ILink link, SerializationInfo info) => SerializeLink(link as TLink, info);

		ILink IGraphSource.DeserializeLink(IConnection connection, SerializationInfo info) => DeserializeLink(connection, info);
	}
}
