/*
 * Describes one tree node by its index path, title, detection info and thumbnail name, with child
 * nodes kept in SubNodes. Category and file identifiers are read through the attached DetectInfo
 * and fall back to defaults when none is attached. Clone copies the child tree recursively, and
 * ClearNode empties a node while keeping its path and title.
 */
using System;
using System.Collections.Generic;
using Model.Data.Sorter;





namespace GALRALIX.DatabaseModel.Database
{
    [Serializable]
    public class NodeLink : System.ICloneable
    {

        #region Constructors

        public NodeLink()
        {
        }

        public NodeLink(List<int> path, string title, DetectInfo detectInfo, string thumbnailName)
        {
            path_ = path;
            title_ = title;
            detectInfo_ = detectInfo;
            thumbnailName_ = thumbnailName;
        }

        #endregion

        #region Public properties

        public List<int> Path
        {
            get
            {
                return path_;
            }
            set
            {
                path_ = value;
            }
        }
        public string Title
        {
            get
            {
                return title_;
            }
            set
            {
                title_ = value;
            }
        }

        /// <summary>
        /// Reports Unknown only when DetectInfo is null. A node starts with a DetectInfo object, so
        /// this happens only after ClearNode or after null is assigned or passed to the
        /// constructor.
        /// </summary>
        public CategoryType CategoryID
        {
            get
            {
                if (detectInfo_ != null)
                    return detectInfo_.CategoryID;
                return CategoryType.Unknown;
            }
        }

        /// <summary>
        /// Falls back to 0 under the same null rule as CategoryID.
        /// </summary>
        public int FileID
        {
            get
            {
                if (detectInfo_ != null)
                    return detectInfo_.FileID;
                return 0;
            }
        }

        public DetectInfo DetectInfo
        {
            get
            {
                return detectInfo_;
            }
            set
            {
                detectInfo_ = value;
            }
        }

        public List<NodeLink> SubNodes
        {
            get
            {
                return subNodes_;
            }
            set
            {
                subNodes_ = value;
            }
        }

        /// <summary>
        /// Returns the last path entry, e.g. 12 for the path [3, 7, 12]. It throws when Path is
        /// empty or still null, as it is after the parameterless constructor.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public int MainTreeNodeId
        {
            get
            {
                return path_[path_.Count - 1];
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool HasChildren
        {
            get
            {
                return subNodes_.Count > 0;
            }
        }

        public string ThumbnailName
        {
            get { return thumbnailName_; }
            set { thumbnailName_ = value; }
        }

        #endregion

        public void ClearNode()
        {
            detectInfo_ = null;
            thumbnailName_ = string.Empty;
            subNodes_.Clear();
        }

        #region ICloneable Members

        public object Clone()
        {
            // The copy gets the same Path list and DetectInfo object, not copies, so changes to
            // either show in both nodes; only the SubNodes tree is duplicated.
            NodeLink clobj = new NodeLink(path_, title_, detectInfo_, thumbnailName_);
            clobj.SubNodes = new List<NodeLink>();
            foreach (NodeLink subnode in subNodes_)
            {
                clobj.SubNodes.Add((NodeLink)subnode.Clone());
            }
            return clobj;
        }

        #endregion

        #region Declarations

        private List<int> path_;
        private List<NodeLink> subNodes_ = new List<NodeLink>();
        private string title_ = "";
        private DetectInfo detectInfo_ = new DetectInfo();
        private string thumbnailName_ = string.Empty;

        #endregion
    }
}
