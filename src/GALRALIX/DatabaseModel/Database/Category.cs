using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Model.Data.Sorter;


namespace GALRALIX.DatabaseModel.Database
{
    /// <summary>
    /// Type of basic categories
    /// </summary>
    [Serializable]
    public class Category
    {
        private CategoryType id_;
        private List<NodeLink> nodes_ = new List<NodeLink>();
        private string name_ = "";

        public Category()
        {
            id_ = CategoryType.Unknown;
        }

        public Category(CategoryType id, string categoryName)
        {
            id_ = id;
            name_ = categoryName;
        }

        /// <summary>
        /// Gets or sets category name
        /// </summary>
        public string Name
        {
            get { return name_; }
            set { name_ = value; }
        }

        /// <summary>
        /// Gets or sets category id
        /// </summary>
        public CategoryType ID
        {
            get { return id_; }
            set { id_ = value; }
        }

        /// <summary>
        /// nodes to store in root storage
        /// </summary>
        public List<NodeLink> Nodes
        {
            get { return nodes_; }
            set { nodes_ = value; }
        }


        /// <summary>
        /// gets count of nodes in category
        /// </summary>
        [XmlIgnore]
        public int CountNodes
        {
            get { return nodes_.Count; }
        }

        /// <summary>
        /// adding node to category
        /// </summary>
        public void AddNodeLink(NodeLink nodeLink)
        {
            nodes_.Add(nodeLink);
        }

        /// <summary>
        /// access to items of category list
        /// </summary>
        public NodeLink this[int index]
        {
            get
            {
                if (index >= 0 && index < nodes_.Count)
                    return nodes_[index];
                return null;
            }
        }

        /// <summary>
        /// sorting Nodes
        /// </summary>
        public void SortNodes()
        {
            nodes_.Sort(new Comparison<NodeLink>(CompareString));
        }

        /// <summary>
        /// comparing string lexicographically
        /// </summary>
        private static int CompareString(NodeLink nodeX, NodeLink nodeY)
        {
            if (nodeX == null)
            {
                if (nodeY == null)
                    return 0;
                else
                    return -1;
            }
            else
            {
                if (nodeY == null)
                    return 1;
            }
            string stringX = nodeX.Title;
            string stringY = nodeY.Title;

            if (stringX == null)
                if (stringY == null)  return 0;
                else return -1;

            if (stringY == null) return 1;

            return stringX.CompareTo(stringY);
        }
    }
}
