/*
 * A named bookmark entity that points at a Node and can also carry a selection, values and a
 * GridValue. It holds its own collection of child bookmarks, which can be re-sorted in place by
 * name, node name, description, selection, creation time or last-edited time, each using a
 * dedicated comparer. Children get their parent link either from Add or, for bookmarks built with
 * a title, from an Inserted handler on the child collection.
 */
using System;
using System.Collections.Generic;
using Model.Data;
using Model.Data.Collections;
using GALRALIX.DatabaseModel.Collections;

namespace GALRALIX.DatabaseModel.Database
{
	public class Bookmark : DataEntity
	{
		private string title = string.Empty;
		private Selection selection = Selection.Empty;
		/// <summary>
		/// Every bookmark starts with an empty, non-null child collection, an empty title and an
		/// empty selection.
		/// </summary>
		private BookmarksCollection bookmarks = new BookmarksCollection();

		private Node node;
		private Value _value;
		private Value _property;

		private GridValue gridValue;

		// ---------------------------------------

		public GridValue GridValue
		{
			get { return gridValue; }
			set { gridValue = value; }
		}

		public BookmarksCollection Nodes
		{
			get { return bookmarks; }
			set { bookmarks = value; }
		}

		public Selection Selection
		{
			get { return selection; }
			set { selection = value; }
		}

		public Value Value
		{
			get { return _value; }
			set { _value = value; }
		}

		public Value Property
		{
			get { return _property; }
			set { _property = value; }
		}

		/// <summary>
		/// Name
		/// </summary>
		public string Title
		{
			get { return title; }
			set { title = value; }
		}

		public Node Node
		{
			get { return node; }
			set { node = value; }
		}

		// ---------------------------------------

		public Bookmark()
		{
		}

		public Bookmark( string title )
		{
			Title = title;
			// Only this constructor subscribes. Bookmarks made with the parameterless constructor
			// get a child's parent set only when the child is added through Add.
			bookmarks.Inserted += new CollectionWithEvents<Bookmark>.CollectionChange( bookmarks_Inserted );
		}

		// ---------------------------------------

		public void Add( Bookmark value )
		{
			// The parent is assigned before insertion, so it is already set when the Inserted
			// handler (if subscribed) sets it again.
			value.parent = this;
			bookmarks.Add( value );
		}

		public void SortByName()
		{
			IComparer<Bookmark> comparer = new BookmarkNameComparer();
			// Sorting reorders this bookmark's own child collection; nested children keep their
			// order.
			bookmarks.Sort( comparer );
		}

		public void SortByNodeName()
		{
			IComparer<Bookmark> comparer = new BookmarkNodeNameComparer();
			bookmarks.Sort( comparer );
		}

		public void SortByDescription()
		{
			IComparer<Bookmark> comparer = new BookmarkDescriptionComparer();
			bookmarks.Sort( comparer );
		}

		public void SortBySelection()
		{
			IComparer<Bookmark> comparer = new BookmarkSelectionComparer();
			bookmarks.Sort( comparer );
		}

		public void SortByCreationTime()
		{
			IComparer<Bookmark> comparer = new BookmarkCreationTimeComparer();
			bookmarks.Sort( comparer );
		}

		public void SortByLastEditedTime()
		{
			IComparer<Bookmark> comparer = new BookmarkLastEditedTimeComparer();
			bookmarks.Sort( comparer );
		}

		// ---------------------------------------

		public override string ToString()
		{
			// Returns the title so lists that display bookmarks show their names.
			return Title;
		}

		public override bool Equals( object obj )
		{
			// Equality is decided by the base class value comparison rather than by reference;
			// UpdateBookmark relies on this same EqualsValue check.
			return base.EqualsValue( obj );
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		// ---------------------------------------

		private void bookmarks_Inserted( int index, object child )
		{
			((Bookmark)child).parent = this;
		}
	}
}
