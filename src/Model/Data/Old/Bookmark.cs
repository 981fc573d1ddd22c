using System;

using Model.Data.Storage.Old;

using OldBookmark = GALRALIX.DatabaseModel.Database.Bookmark;

namespace Model.Data.Old
{
	/// <summary>
	/// Bookmark of the view of an old case. Its node is the tree item of the bookmarked node, and
	/// its description is the second row of its grid. Commit writes the title and selection back.
	/// </summary>
	public class Bookmark : Model.Data.Bookmark
	{
		protected StorageModel model_;
		protected OldBookmark bookmark_;

		protected Bookmark(StorageModel model, OldBookmark bookmark)
			: base(bookmark.Title)
		{
			model_ = model;
			bookmark_ = bookmark;
			id_ = bookmark.id;
			selection_ = bookmark.Selection;

			if (bookmark.GridValue != null && bookmark.GridValue.Rows.Count > 1)
				description_ = bookmark.GridValue.Rows[1].Values[1].Link;
			if (bookmark.Node != null)
				node_ = model_.Algorithms.SearchItemByIdAlgorithm.Search(model_.Root, bookmark.Node.id);
		}

		public static Bookmark FromData(StorageModel model, OldBookmark bookmark)
		{
			return new Bookmark(model, bookmark);
		}

		public override AbstractItemModel Value
		{
			get { return value_; }
		}

		public override Selection Selection
		{
			get { return selection_; }
			set { selection_ = value; }
		}

		public override string Title
		{
			get { return title_; }
			set { title_ = value; }
		}

		public override string Description
		{
			get { return description_; }
			set { description_ = value; }
		}

		public override Model.Data.TreeItem Node
		{
			get { return node_; }
			set { node_ = value; }
		}

		public override Model.Data.Properties Properties
		{
			get { return properties_; }
			set { properties_ = value; }
		}

		public override bool CanFetchMore()
		{
			return false;
		}

		public override void FetchMore(out AbstractItemModel model)
		{
			model = null;
		}

		public override void Commit()
		{
			bookmark_.Title = title_;
			bookmark_.Selection = selection_;
		}
	}
}
