using System.Collections;
using System.Collections.Generic;
using System.IO;
using Model.Data.Sorter;

namespace Model.Data.Components
{
	/// <summary>
	/// The sorter's categories and the nodes found for each. This base keeps them in memory only;
	/// storages override the loading, storing and thumbnail streams.
	/// </summary>
	public class SorterComponent : IComponent, IEnumerable<Category>
	{
		/// <summary>
		/// A binary of the case that the sorter can classify.
		/// </summary>
		public struct BinaryObject
		{
			public int dsItemId;
		}

		#region Fields
		protected bool isDirty_ = false;
		protected List<Category> categories_ = new List<Category>();
		#endregion

		public SorterComponent()
		{
		}

		#region IComponent Members
		public override void Commit()
		{
			isDirty_ = false;
		}

		/// <summary>
		/// Drops the categories, so the next LoadData loads them again.
		/// </summary>
		public override void Rollback()
		{
			categories_.Clear();
			isDirty_ = false;
		}
		#endregion

		#region Methods
		/// <summary>
		/// Removes the nodes from every category; the categories stay.
		/// </summary>
		public virtual void Clear()
		{
			foreach (Category category in categories_)
				category.Nodes.Clear();
			isDirty_ = true;
		}

		/// <summary>
		/// Without a storage there are no thumbnails, so both streams are empty.
		/// </summary>
		public virtual Stream GetReadStream(string thumbnailName)
		{
			return Stream.Null;
		}

		public virtual Stream GetWriteStream(string thumbnailName)
		{
			return Stream.Null;
		}

		public virtual void LoadData()
		{
			if (categories_.Count == 0)
				LoadDefaultCategories();
		}

		public virtual List<BinaryObject> GetAllBinaries()
		{
			return new List<BinaryObject>();
		}

		/// <summary>
		/// One category for each type from Unknown up to MaxCategory, named after the type.
		/// </summary>
		protected void LoadDefaultCategories()
		{
			categories_.Clear();
			for (CategoryType type = CategoryType.Unknown; type < CategoryType.MaxCategory; type++)
				categories_.Add(new Category(type, type.ToString(), this));
			isDirty_ = true;
		}

		/// <summary>
		/// Returns null when no category has this type.
		/// </summary>
		protected Category GetCategory(CategoryType type)
		{
			foreach (Category category in categories_)
				if (category.CategoryType == type)
					return category;
			return null;
		}
		#endregion

		#region IEnumerable<Category> Members
		IEnumerator<Category> IEnumerable<Category>.GetEnumerator()
		{
			return categories_.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return categories_.GetEnumerator();
		}
		#endregion
	}
}
