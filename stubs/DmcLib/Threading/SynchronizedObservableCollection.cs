// Stand-in for the maker's general library (DmcLib): only the members the program calls.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace DmcLib.Threading
{
	/// <summary>
	/// An observable collection whose changes and walks hold one lock, so threads may share it.
	/// </summary>
	public class SynchronizedObservableCollection<T> : ObservableCollection<T>
	{
		private readonly object sync = new object();

#if WINDOWS
		/// <summary>
		/// WPF's views of the collection take changes made on other threads under its lock.
		/// </summary>
		public SynchronizedObservableCollection()
		{
			System.Windows.Data.BindingOperations.EnableCollectionSynchronization(this, sync);
		}
#endif

		public void AddRange(IEnumerable<T> items)
		{
			lock (sync)
			{
				foreach (var item in items)
				{
					Add(item);
				}
			}
		}

		/// <summary>
		/// Runs the action on a copy of the items, so the action may change the collection.
		/// </summary>
		public void ForEach(Action<T> action)
		{
			List<T> items;
			lock (sync)
			{
				items = this.ToList();
			}
			items.ForEach(action);
		}

		protected override void InsertItem(int index, T item)
		{
			lock (sync)
			{
				base.InsertItem(index, item);
			}
		}

		protected override void RemoveItem(int index)
		{
			lock (sync)
			{
				base.RemoveItem(index);
			}
		}

		protected override void SetItem(int index, T item)
		{
			lock (sync)
			{
				base.SetItem(index, item);
			}
		}

		protected override void ClearItems()
		{
			lock (sync)
			{
				base.ClearItems();
			}
		}
	}
}
