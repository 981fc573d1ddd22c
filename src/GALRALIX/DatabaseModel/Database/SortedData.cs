using Model.Data.Sorter;

namespace GALRALIX.DatabaseModel.Database
{
	using System;
	using System.Collections.Generic;
	using System.Xml.Serialization;

	/// <summary>
	/// Summary description for SortedData.
	/// </summary>
	[Serializable]
	public class SortedData : IDisposable
	{
		/// <summary>
		/// count categories
		/// </summary>
		private const int categoryCount_ = 13;

		/// <summary>
		/// Stores all categories
		/// </summary>
		private List<Category> categories_ = new List<Category>();
		// unknown, compressed, databases, documents, email, executable, graphics, multimedia, spreadsheets, text, xml, chats, encrypted


		/// <summary>
		/// Initializes a new instance of the <see cref="GALRALIX.DatabaseModel.Database.SortedData"/> class.
		/// </summary>
		public SortedData()
		{
		}

		/// <summary>
		/// Destructor.
		/// </summary>
		~SortedData()
		{
			this.Dispose();
		}

		#region Members
		
		/// <summary>
		/// Disposes of the object as per Dispose pattern.
		/// </summary>
		public void Dispose()
		{
			// Take this object off the finalization queue
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Gets count of categories
		/// </summary>
		[XmlIgnore]
		public int CountCategories
		{
			get { return categoryCount_; }
		}


		/// <summary>
		/// Gets or sets Categories list,
		/// </summary>
		public List<Category> Categories
		{
			// A public getter and setter make this list part of the XML form; CountCategories is
			// marked XmlIgnore and is not written.
			set { categories_ = value; }
			get { return categories_; }
		}



		/// <summary>
		/// Deletes the link to node from any category where this node is saved
		/// </summary>
		/// <param name="nodeID">
		/// A <see cref="System.Int32"/>
		/// </param>
		public void DeleteNode(int nodeID)
		{
			// Links are collected first and removed after the scan, since removing inside the
			// index loop would shift the indices and skip entries.
			foreach (Category category in categories_)
			{
				if (category == null)
					continue;

				List<NodeLink> nodeLinks = new List<NodeLink>();

				for (int j = 0; j < category.CountNodes; j++)
				{
					// node link
					NodeLink nodeLink = category[j];

					if (nodeLink != null)
					{
						// нода
						for (int n = 0; n < nodeLink.Path.Count; n++)
						{
							// A link goes if the node appears anywhere in its Path, not only at
							// the end: deleting 4 removes a link with Path 1, 4, 9, so links below
							// the node go too.
							int n_id = nodeLink.Path[n];
							if (nodeID == n_id)
							{
								nodeLinks.Add(nodeLink);
								break;
							}
						}
					}
				}

				foreach (NodeLink link in nodeLinks)
				{
					category.Nodes.Remove(link);
				}

			}
		}


		/// <summary>
		/// Returns DetectInfo structure according to nodeID
		/// </summary>
		/// <param name="nodeID">
		/// A <see cref="System.Int32"/>
		/// </param>
		/// <returns>
		/// A <see cref="DetectInfo"/>
		/// </returns>
		public DetectInfo GetNodeType(int nodeID)
		{
			foreach (Category category in categories_)
			{
				if (category == null)
					continue;

				for (int j = 0; j < category.CountNodes; j++)
				{
					// node link
					NodeLink nodeLink = category[j];

					// Only the last Path element identifies the linked node, so Path must not be
					// empty. The first match in list order wins, and null means no category holds
					// the node.
					if ((nodeLink != null) && (nodeLink.Path != null) && (nodeLink.Path[nodeLink.Path.Count - 1] == nodeID))
						return nodeLink.DetectInfo;

				}
			}
			return null;
		}

		/// <summary>
		/// Sorts nodes in all categories
		/// </summary>
		public void SortNodesInCategories()
		{
			foreach (Category category in categories_)
			{
				if (category != null)
					category.SortNodes();
			}
		}

		/// <summary>
		/// Creates the default categories.
		/// </summary>
		public void LoadCategories()
		{
			// Categories are appended without clearing; calling this twice duplicates them, and
			// GetCategory then returns the first copy.
			AddCategory(new Category(CategoryType.Unknown, "Unknown"));
			AddCategory(new Category(CategoryType.Compressed, "Compressed"));
			AddCategory(new Category(CategoryType.Databases, "Databases"));
			AddCategory(new Category(CategoryType.Documents, "Documents"));
			AddCategory(new Category(CategoryType.Email, "Email"));
			AddCategory(new Category(CategoryType.Executable, "Executable"));
			AddCategory(new Category(CategoryType.Graphics, "Graphics"));
			AddCategory(new Category(CategoryType.Multimedia, "Multimedia"));
			AddCategory(new Category(CategoryType.Spreadsheets, "Spreadsheets"));
			AddCategory(new Category(CategoryType.Text, "Text"));
			AddCategory(new Category(CategoryType.XML, "XML"));
			AddCategory(new Category(CategoryType.Chats, "Chats"));
			AddCategory(new Category(CategoryType.Encrypted, "Encrypted"));
		}
		#endregion

		#region Methods

		/// <summary>
		/// Gets category by category id
		/// </summary>
		/// <param name="id">
		/// A <see cref="CategoryType"/>
		/// </param>
		/// <returns>
		/// A <see cref="Category"/>
		/// </returns>
		public Category GetCategory(CategoryType id)
		{
			// Returns the first category with this ID, or null when none matches.
			foreach (Category category in categories_)
				if (category.ID == id)
					return category;
			return null;
		}


		/// <summary>
		/// Gets Category by category name
		/// </summary>
		/// <param name="name">
		/// A <see cref="System.String"/>
		/// </param>
		/// <returns>
		/// A <see cref="Category"/>
		/// </returns>
		public Category GetCategory(string name)
		{
			// Names are compared with ==, which is ordinal and case-sensitive.
			foreach (Category category in categories_)
				if (category.Name == name)
					return category;
			return null;
		}

		/// <summary>
		/// Adds new category and add him to SortedData
		/// </summary>
		/// <param name="category">
		/// A <see cref="Category"/>
		/// </param>
		private void AddCategory(Category category)
		{
			categories_.Add(category);
		}
		
		#endregion
		
	}
}
