/*
 * A list wrapper that raises an event before and after each add, remove and clear, so listeners
 * can follow changes. Every change goes through core_, a private List<T>, and an event fires only
 * when a handler is attached. Sorting and reading by index raise no events.
 */
using System;
using System.Collections.Generic;

namespace Model.Data.Collections
{
	[Serializable]
	public class CollectionWithEvents<T> : ICollection<T>
	{
		#region Inner class(es)
		#region Delegate declarations
		public delegate void CollectionClear();
		public delegate void CollectionChange(int index, T value);
		#endregion
		#endregion

		#region Delegate events
		public event CollectionClear Cleared = null;
		public event CollectionClear Clearing = null;
		public event CollectionChange Inserted = null;
		public event CollectionChange Inserting = null;
		public event CollectionChange Removed = null;
		public event CollectionChange Removing = null;
		#endregion

		#region Constructors
		public CollectionWithEvents()
		{
		}
		#endregion

		#region Indexers
		public T this[int index]
		{
			get { return (core_[index]); }
		}
		#endregion

		#region Sort/Search methods
		public void Sort(IComparer<T> comp)
		{
			core_.Sort(comp);
		}
		#endregion

		#region Methods
		public override string ToString()
		{
			// Lists only the positions, not the items, after the type name and count. For example,
			// two items give the header followed by entries 0 and 1.
			string s = this.GetType().ToString() + " [" + this.Count + "]";

			for (int loop = 0; loop < this.Count; loop++)
			{
				s += "\n\n " + loop;
			}

			return s;
		}
		#endregion

		#region Protection/override methods
		private void OnInserting(int index, T item)
		{
			if (Inserting != null)
				Inserting(index, item);
		}

		private void OnInserted(int index, T item)
		{
			if (Inserted != null)
				Inserted(index, item);
		}

		private void OnRemoving(int index, T item)
		{
			if (Removing != null)
				Removing(index, item);
		}

		private void OnRemoved(int index, T item)
		{
			if (Removed != null)
				Removed(index, item);
		}

		private void OnClearing()
		{
			if (Clearing != null)
				Clearing();
		}

		private void OnCleared()
		{
			if (Cleared != null)
				Cleared();
		}
		#endregion

		#region ICollection<T> interface (Extension to IList<T> allowing notifications)
		public void Add(T item)
		{
			// The new item's index is the count before adding, and Inserting and Inserted both
			// receive it. For example, adding to a list of 3 reports index 3 to both.
			int index = core_.Count;
			OnInserting(index, item);
			core_.Add(item);
			OnInserted(index, item);
		}

		public void Clear()
		{
			OnClearing();
			core_.Clear();
			OnCleared();
		}

		public bool Contains(T item)
		{
			return (core_.IndexOf(item) != -1);
		}

		public int IndexOf(T item)
		{
			return core_.IndexOf(item);
		}

		public void CopyTo(T[] array, int arrayIndex)
		{
			core_.CopyTo(array, arrayIndex);
		}

		public int Count
		{
			get { return (core_.Count); }
		}

		public bool IsReadOnly
		{
			// Always writable, since the collection has no read-only mode.
			get { return (false); }
		}

		public bool Remove(T item)
		{
			// Only the first match is removed, and both Removing and Removed report its index. If
			// the item is absent, no event fires and false is returned.
			int index = core_.IndexOf(item);

			if (-1 != index)
			{
				OnRemoving(index, item);
				core_.Remove(item);
				OnRemoved(index, item);
				return (true);
			}

			return (false);
		}

		public IEnumerator<T> GetEnumerator()
		{
			return ((IEnumerator<T>)core_.GetEnumerator());
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return ((System.Collections.IEnumerator)core_.GetEnumerator());
		}
		#endregion

		#region Fields
		private List<T> core_ = new List<T>();
		#endregion
	}
}
