/*
 * Keeps the bookmarks of a Firebird storage model in the inherited bookmarks_ list and raises the
 * base events on add, delete and update. Add and Delete change both the list and the database
 * through FirebirdCaseWrapper and mark the model dirty. Update writes to the database without
 * marking the model dirty. Reading goes through BookmarksEnumerator when a connection exists,
 * which loads bookmarks when the list it holds is empty.
 */
using System;
using System.Collections.Generic;

using Model.Data;
using Model.Data.Firebird;
using Model.Data.Storage.Firebird;

namespace Model.Data.Components.Firebird
{
    /// <summary>
    /// Implementation for Firebird of bookmarks component
    /// </summary>
	public class BookmarksComponent : Model.Data.Components.BookmarksComponent
	{
		protected StorageModel model_;

        public BookmarksComponent(StorageModel model)
		{
			model_ = model;
		}

		/// <summary>
		/// The bookmark is in the list before UpdateBookmark stores it, and the event fires after
		/// both.
		/// </summary>
		public override void Add(Bookmark bookmark)
		{
			bookmarks_.Add(bookmark);
			FirebirdCaseWrapper.UpdateBookmark(model_, bookmark as Model.Data.Firebird.Bookmark);
			model_.IsDirty = true;
			OnBookmarkAdded(bookmark);
		}
		
		public override void Delete(Bookmark bookmark)
		{
			// The `as` cast gives null for a bookmark that is not the Firebird type.
			FirebirdCaseWrapper.DeleteBookmark(model_, bookmark as Model.Data.Firebird.Bookmark);
			bookmarks_.Remove(bookmark);
			model_.IsDirty = true;
			OnBookmarkDeleted(bookmark);
		}
		
		public override Bookmark Update(Bookmark bookmark)
		{
			FirebirdCaseWrapper.UpdateBookmark(model_, bookmark as Model.Data.Firebird.Bookmark);
			OnBookmarkUpdated(bookmark);
			return bookmark;
		}

        /// <summary>
        /// With no model or connection, only the bookmarks already in memory are enumerated.
        /// </summary>
        protected override IEnumerator<Bookmark> GetCustomEnumerator()
		{
			if (model_ != null && model_.Connection != null)
				return new BookmarksEnumerator(model_, ref bookmarks_);
			return bookmarks_.GetEnumerator();
		}
			
		public override int Count
		{
			get
			{
				throw new NotImplementedException();
			}
		}
		
		public override void Commit()
		{
		}
		
		public override void Rollback()
		{
			throw new NotImplementedException();
		}
		
		/// <summary>
		/// Enumerators already created keep their own model.
		/// </summary>
		public void SetModel(StorageModel model) 
		{
			model_ = model;
		}
	}	
	
	public class BookmarksEnumerator : IEnumerator<Bookmark>
	{
        private List<Bookmark> list_;
		private StorageModel model_;
		private int currentPosition_ = -1;
			
		public BookmarksEnumerator(StorageModel model, ref List<Bookmark> children)
		{
			model_ = model;
			list_ = children;
		}
			
		public Bookmark Current
		{
			get { return list_[currentPosition_]; }
		}
			
		public void Dispose() {}
			
		object System.Collections.IEnumerator.Current
		{
			get { return this.Current; }
		}
			
		/// <summary>
		/// The increment comes first, so the first call checks index 0. While the list stays empty,
		/// every call queries the database again.
		/// </summary>
		public bool MoveNext()
		{
			bool res = false;
			currentPosition_++;
			if (list_.Count == 0)
			{
				FirebirdCaseWrapper.GetBookmarks(model_, ref list_);
			}
			if (currentPosition_ < list_.Count) res = true;
			return res;
		}
			
		public void Reset()
		{
			// Already loaded bookmarks are kept.
			currentPosition_ = -1;
		}
	}
}
