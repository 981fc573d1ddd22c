/*
 * Holds one link in a tree of sorter results: its id, title, thumbnail name and the detection info
 * of a found file. The constructor appends each link to its parent's SubNodes, so creating links
 * from the top down builds the tree with no further calls. The tree item of the detected file is
 * found through the storage model's search algorithm on first access and then cached.
 */
using System.Collections.Generic;
using Model.Data.Storage;

namespace Model.Data.Sorter
{
    /// <summary>
    /// Link from the sorter to a tree item. A link with a parent is added to the parent's
    /// SubNodes.
    /// </summary>
    public class NodeLink
    {
        private int id_;
        private NodeLink parent_;
        private string title_;
        private DetectInfo detectInfo_;
        private string thumbnailName_;
        private IStorageModel model_;
        private TreeItem treeNode_ = null;
        private List<NodeLink> subNodes_ = new List<NodeLink>();

        public NodeLink(int id, NodeLink parent, string title, DetectInfo detectInfo, string thumbnailName, IStorageModel model)
        {
            id_ = id;
            parent_ = parent;
            title_ = title;
            detectInfo_ = detectInfo;
            thumbnailName_ = thumbnailName;
            model_ = model;
            // A root link has no parent; any other link is added exactly once per construction,
            // and nothing checks for duplicates.
            if (parent_ != null)
                parent_.SubNodes.Add(this);
        }

        public int ID
        {
            get { return id_; }
            set { id_ = value; }
        }

        public NodeLink Parent
        {
            get { return parent_; }
        }

        public string Title
        {
            get { return title_; }
        }

        public string ThumbnailName
        {
            get { return thumbnailName_; }
        }

        public DetectInfo DetectInfo
        {
            get { return detectInfo_; }
        }

        public CategoryType CategoryID
        {
            // A link without detection info, such as a grouping folder, reports Unknown.
            get { return (detectInfo_ == null) ? CategoryType.Unknown : detectInfo_.CategoryID; }
        }

        /// <summary>
        /// The tree item of the detected file, looked up by its ID on first access.
        /// </summary>
        public TreeItem TreeNode
        {
            get
            {
                // Needs both detection info and a model; a null result from Search is not cached,
                // so the search runs again on the next access.
                if (treeNode_ == null)
                    treeNode_ = model_.Algorithms.SearchItemByIdAlgorithm.Search(model_.Root, detectInfo_.FileID);
                return treeNode_;
            }
        }

        public List<NodeLink> SubNodes
        {
            get { return subNodes_; }
        }

        public bool HasChildren
        {
            get { return subNodes_.Count > 0; }
        }
    }
}
