/*
 * Abstract base for the collection of a case's bookmarks. Subclasses implement Add, Delete, Update
 * and enumeration, and raise the events through the protected On methods. Both foreach forms go
 * through GetCustomEnumerator, and Count reports only bookmarks_.
 */
using System.Collections;
using System.Collections.Generic;

namespace Model.Data.Components
{
	/// <summary>
	/// The case's bookmarks. Changes raise the matching event.
	/// </summary>
	public abstract class BookmarksComponent : IComponent, IEnumerable<Bookmark>
	{
		#region Events
		public delegate void BookmarkEventHandler(Bookmark bookmark);
		public event BookmarkEventHandler BookmarkAdded;
		public event BookmarkEventHandler BookmarkDeleted;
		public event BookmarkEventHandler BookmarkUpdated;
		#endregion

		#region Fields
		protected List<Bookmark> bookmarks_ = new List<Bookmark>();
		#endregion

		#region Abstract Methods
		public abstract void Add(Bookmark bookmark);
		public abstract void Delete(Bookmark bookmark);
		/// <summary>
		/// Unlike Add, Update returns a Bookmark, which lets an implementation hand back an object
		/// other than the one passed in.
		/// </summary>
		public abstract Bookmark Update(Bookmark bookmark);
		protected abstract IEnumerator<Bookmark> GetCustomEnumerator();
		#endregion

		/// <summary>
		/// Number of bookmarks loaded so far.
		/// </summary>
		public virtual int Count
		{
			get { return bookmarks_.Count; }
		}

		#region Internals
		/// <summary>
		/// Without the null check, raising the event with no subscribers would throw.
		/// </summary>
		protected void OnBookmarkAdded(Bookmark bookmark)
		{
			if (BookmarkAdded != null)
				BookmarkAdded(bookmark);
		}

		protected void OnBookmarkDeleted(Bookmark bookmark)
		{
			if (BookmarkDeleted != null)
				BookmarkDeleted(bookmark);
		}

		protected void OnBookmarkUpdated(Bookmark bookmark)
		{
			if (BookmarkUpdated != null)
				BookmarkUpdated(bookmark);
		}
		#endregion

		#region IEnumerable<Bookmark> Members
		/// <summary>
		/// Both the generic and non-generic enumerators use the subclass enumerator.
		/// </summary>
		IEnumerator<Bookmark> IEnumerable<Bookmark>.GetEnumerator()
		{
			return (GetCustomEnumerator());
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return (GetCustomEnumerator());
		}
		#endregion
	}
}
