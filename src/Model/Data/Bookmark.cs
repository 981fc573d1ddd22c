/*
 * Abstract bookmark: a titled reference to a tree node and a value, with a selection and a
 * description supplied by subclasses. It has no parent, no children and no check state, and it
 * always shows the book icon.
 */
using System;
using Model.Data.Collections;
using Model.Data.Utils;
using Model.Utils;

namespace Model.Data
{
	public abstract class Bookmark : AbstractItemModel
	{
		#region Properties
		public abstract AbstractItemModel Value
		{
			get;
		}

		public abstract Selection Selection
		{
			get;set;
		}

		public abstract string Title
		{
			get;set;
		}

		public abstract string Description
		{
			get;set;
		}

		public abstract TreeItem Node
		{
			get;set;
		}

		protected string title_ = string.Empty;
		protected string description_ = string.Empty;
		protected Selection selection_ = Selection.Empty;
		protected TreeItem node_ = null;
		protected AbstractItemModel value_ = null;
		#endregion

		#region Methods
		public override int SubItemsCount
		{
			get { throw new NotSupportedException(); }
		}

		public override IconType Icon
		{
			// The icon is fixed, and setting it throws NotSupportedException.
			get { return (IconType.Book); }
			set { throw new NotSupportedException(); }
		}

		public override CheckState CheckState
		{
			get { throw new NotSupportedException(); }
			set { throw new NotSupportedException(); }
		}

		public abstract void Commit();

		public override string ToString()
		{
			// Shows the abstract Title, so the subclass's getter decides the text.
			return (Title);
		}
		#endregion Methods

		#region Constructors
		public Bookmark(string title)
			: base(null, Meaning.Undefined, ModelType.Bookmark, DataType.Undefined)
		{
			title_ = title;
		}
		#endregion Constructors

		public override bool Equals(object obj)
		{
			// Two bookmarks are equal when their IDs match, whatever their titles. Anything that
			// is not a Bookmark, including null, is unequal.
			Bookmark bookmark = obj as Bookmark;

			return (bookmark != null && this.ID == bookmark.ID);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode ();
		}
	}
}
