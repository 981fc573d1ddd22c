/*
 * Enumerates a Row's cells from a list it shares with that row. MoveNext advances against the
 * row's SubItemsCount instead of the list length. When the cursor passes the cells loaded so far,
 * it asks the row to fetch more, and anything added to the shared list becomes readable through
 * Current.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Model.Data;

namespace Model.Data.Old
{
	public class RowsEnumerator : IEnumerator< Model.Data.Cell >
	{
		private List< Model.Data.Cell > list_ = null;
		private Row item_;
		/// <summary>
		/// -1 places the cursor before the first cell, as IEnumerator requires.
		/// </summary>
		int currentPosition_ = -1;

		public RowsEnumerator( Row item, ref List< Model.Data.Cell > children )
		{
			item_ = item;
			this.list_ = children;
		}

		#region IEnumerator<Cell> Members

		public Model.Data.Cell Current
		{
			get
			{
				// Indexes the list directly, so it is valid only after a MoveNext that returned
				// true and while the position is inside the loaded cells.
				return list_[ currentPosition_ ];
			}
		}

		#endregion

		#region IDisposable Members

		public void Dispose()
		{
		}

		#endregion

		#region IEnumerator Members

		object IEnumerator.Current
		{
			get { return Current; }
		}

		public bool MoveNext()
		{
			bool retVal = false;
			currentPosition_++;

			// так как колонки потенциально имеют большее кол-во строк, чем изначально добавлено потомков
			if( currentPosition_ < item_.SubItemsCount )
				retVal = true;

			// For example, with SubItemsCount 10 and 4 cells loaded, reaching position 4 still
			// returns true and triggers FetchMore. The model that FetchMore outputs is discarded.
			if( currentPosition_ >= list_.Count
				&& item_.CanFetchMore() )
			{
				AbstractItemModel model = null;
				item_.FetchMore( out model );
			}
			
			return retVal;
		}

		public void Reset()
		{
			currentPosition_ = -1;
		}

		#endregion
	}
}
