/*
 * Steps by index through a bookmark property's label/value pairs, using the list the item's Load
 * returns and starting before the first entry.
 */
using System;
using System.Collections.Generic;

namespace Model.Data.Firebird
{
	public class BookmarkPropertyEnumerator : IEnumerator<KeyValuePair<Data.PropertyCell, Data.PropertyCell>>
	{
		#region Fields
		List<KeyValuePair<Data.PropertyCell, Data.PropertyCell>> list_;

		/// <summary>
		/// -1 means before the first element; reading Current there throws, because the list index
		/// is out of range.
		/// </summary>
		int currentPosition_ = -1;
		#endregion // Fields

		#region Instance
		public BookmarkPropertyEnumerator(
			BookmarkProperty item
			)
		{
			list_ = item.Load();
		}
		#endregion // Instance

		#region IEnumerator<KeyValuePair<Cell,Cell>> Members
		public KeyValuePair<Data.PropertyCell, Data.PropertyCell> Current
		{
			get
			{
				return list_[currentPosition_];
			}
		}
		#endregion // IEnumerator<KeyValuePair<Cell,Cell>> Members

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
		/// Advances, then reports whether the new index is inside the list: with seven pairs, seven
		/// calls return true and the eighth false. Past the end the index keeps rising.
		/// </summary>
		public bool MoveNext()
		{
			bool moveNext = false;
			currentPosition_++;
			if (currentPosition_ < list_.Count)
			{
				moveNext = true;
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
