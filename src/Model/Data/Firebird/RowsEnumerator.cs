/*
 * Enumerates a row's cells and has the row load them from storage when the position reaches the
 * end of the cached list. The number of steps comes from the row's SubItemsCount, not from how
 * many cells are cached.
 */
using System;
using System.Collections.Generic;
using Model.Data.Storage.Firebird;

namespace Model.Data.Firebird
{
	public class RowsEnumerator : IEnumerator<Data.Cell>
	{
		#region Fields
		/// <summary>
		/// The row's cell list given at construction, so cells the row clears from and adds to that
		/// list are seen here.
		/// </summary>
		List<Data.Cell> list_;

		StorageModel model_;
		Row item_;

		int currentPosition_ = -1;
		#endregion // Fields

		#region Instance
		public RowsEnumerator(
			StorageModel model,
			Row item,
			ref List<Data.Cell> children)
		{
			model_ = model;
			item_ = item;
			list_ = children;
		}
		#endregion // Instance

		#region IEnumerator<Cell> Members
		public Data.Cell Current
		{
			get
			{
				return list_[currentPosition_];
			}
		}
		#endregion // IEnumerator<Cell> Members

		#region IDisposable Members
		public void Dispose()
		{

		}
		#endregion // IDisposable Members

		#region IEnumerator Members

		object System.Collections.IEnumerator.Current
		{
			get { return Current; }
		}

		/// <summary>
		/// Example with SubItemsCount 3 and no cached cells: the first call moves to 0, finds the
		/// cache exhausted and the row fetches its cells, then returns true, as do the next two
		/// calls; the fourth returns false without fetching, because CanFetchMore is then false.
		/// </summary>
		public bool MoveNext()
		{
			bool moveNext = false;
			currentPosition_++;
			if (currentPosition_ < item_.SubItemsCount)
			{
				moveNext = true;
			}

			if (currentPosition_ >= list_.Count)
			{
				if (item_.CanFetchMore())
				{
					AbstractItemModel thisChildModel = null;
					item_.FetchMore(out thisChildModel);
				}
			}

			return moveNext;
		}

		public void Reset()
		{
			currentPosition_ = -1;
		}
		#endregion
	}
}
