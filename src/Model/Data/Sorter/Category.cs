/*
 * Holds one sorter category: its type, its name, the SorterComponent that owns it and the NodeLink
 * entries sorted into it.
 */
using System.Collections.Generic;
using Model.Data.Components;

namespace Model.Data.Sorter
{
    /// <summary>
    /// A sorter category and the nodes sorted into it.
    /// </summary>
    public class Category
    {
        private int id_ = -1;
        private CategoryType categoryType_;
        private string name_;
        private SorterComponent owner_;
        private List<NodeLink> nodes_ = new List<NodeLink>();

        public Category(CategoryType categoryType, string name, SorterComponent owner)
        {
            categoryType_ = categoryType;
            name_ = name;
            owner_ = owner;
        }

        /// <summary>
        /// -1 until the category is stored.
        /// </summary>
        public int ID
        {
            get { return id_; }
            set { id_ = value; }
        }

        public CategoryType CategoryType
        {
            get { return categoryType_; }
        }

        public string Name
        {
            get { return name_; }
        }

        /// <summary>
        /// Returns the list itself, not a copy, so callers add links to the category through it.
        /// </summary>
        public List<NodeLink> Nodes
        {
            get { return nodes_; }
        }
    }
}
