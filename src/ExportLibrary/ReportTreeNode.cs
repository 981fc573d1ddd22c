/*
 * Describes one node of the report tree as XML-serializable data: title, link, icon, meaning and
 * child nodes, plus optional properties, settings, bookmarks, attachments, case-info tables,
 * product info and report settings. A node built from a model tree item records the item's ID and
 * wraps the item's hashes in a ReportNodeHash, both in the constructor and whenever TreeItem is
 * assigned. The tree item, the parent back-reference and the child tag total are excluded from the
 * XML, so after loading they hold their defaults until callers set them.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Collections;

using Model.Data;

namespace ExportLibrary
{
    /// <summary>
    /// XmlInclude lets the serializer write table and binary subclasses found in the Nodes list.
    /// </summary>
    [Serializable]
    [XmlType(TypeName = "Node")]
    [XmlRoot(ElementName = "Node")]
    [XmlInclude(typeof(ReportBinaryNode))]
    [XmlInclude(typeof(ReportTableNode))]
    public class ReportTreeNode
    {
        protected int id_ = -1;
        /// <summary>
        /// Stays -1 when the node has no tree item; unlike TreeItem it is serialized, so it
        /// survives loading.
        /// </summary>
        protected int itemId_ = -1;
        /// <summary>
        /// Starts empty, but the setter accepts any list, including null.
        /// </summary>
        private List<ReportTableNode> caseInfos_ = new List<ReportTableNode>();
        protected string link_ = String.Empty;
        protected IconType icon_ = IconType.Undefined;
        protected string title_ = String.Empty;
        private ReportProductInfo productInfo_;
        //!!! Don't delete the list's initializing
        protected List<ReportTreeNode> nodes_ = new List<ReportTreeNode>();
        /// <summary>
        /// Built from the tree item's hashes, or assigned directly through Hash.
        /// </summary>
        private ReportNodeHash reportNodeHash_;
        protected TreeItem treeItem_;
        protected Meaning meaning_;
        protected ReportProperties properties_;
        protected ArrayList settings_;
        private Settings reportSettings_;
        /// <summary>
        /// Bookmarks and attachments start null and are not created on demand, so readers have to
        /// check for null.
        /// </summary>
        private List<ReportBookmark> bookmarks_;
        private List<ReportAttachment> attachments_;

        /// <summary>
        /// Only draws an ID; title and link stay empty and meaning keeps its default value until
        /// the serializer or a caller sets them.
        /// </summary>
        public ReportTreeNode()
        {
            id_ = IDGenerator.Next();
        }

        /// <summary>
        /// An icon of -1 means no icon was supplied; tables then default to Binary and folders to
        /// NoIcon.
        /// </summary>
        public ReportTreeNode(string title, IconType icon, Meaning meaning, TreeItem treeItem)
        {
            id_ = IDGenerator.Next();

            // With no tree item, ItemID stays -1 and no hash is built.
            if (null != treeItem)
            {
                itemId_ = treeItem.ID;
                treeItem_ = treeItem;
            }

            meaning_ = meaning;

            title_ = title;
            // The link starts out equal to the title until it is set otherwise.
            link_ = title_;
            // Example: Table with Undefined gets Binary, Folder with Undefined gets NoIcon, and
            // Binary with Undefined keeps Undefined; any supplied icon is kept as given.
            if (meaning_ == Meaning.Table && icon == IconType.Undefined)
            {
                icon_ = IconType.Binary;
            }
            else if (meaning_ == Meaning.Folder && icon == IconType.Undefined)
            {
                icon_ = IconType.NoIcon;
            }
            else
            {
                icon_ = icon;
            }

            // Unlike the TreeItem setter, this skips the hash when the item's Hashes is null,
            // leaving Hash null.
            if (null != treeItem_ && null != treeItem_.Hashes)
            {
                reportNodeHash_ = new ReportNodeHash(treeItem_.Hashes);
            }
        }

        /// <summary>
        /// Get-only, but XmlSerializer fills it on load by adding to the existing list, which is
        /// why the field must be initialised.
        /// </summary>
        public List<ReportTreeNode> Nodes
        {
            get
            {
                return nodes_;
            }
        }

        /// <summary>
        /// An untyped list that is null until assigned.
        /// </summary>
        public ArrayList Settings
        {
            get
            {
                return settings_;
            }

            set
            {
                settings_ = value;
            }
        }

        public ReportProperties Property
        {
            get
            {
                return properties_;
            }

            set
            {
                properties_ = value;
            }
        }

        /// <summary>
        /// Reads and writes the icon field, which the XML carries under this name.
        /// </summary>
        public virtual IconType NodeType
        {
            get
            {
                return icon_;
            }

            set
            {
                icon_ = value;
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

        public virtual Meaning Meaning
        {
            get
            {
                return meaning_;
            }

            set
            {
                meaning_ = value;
            }
        }

        public List<ReportTableNode> CaseInfos
        {
            get
            {
                return caseInfos_;
            }
            set
            {
                caseInfos_ = value;
            }
        }

        public ReportProductInfo ProductInfo
        {
            set
            {
                productInfo_ = value;
            }

            get
            {
                return productInfo_;
            }
        }

        public ReportNodeHash Hash
        {
            get
            {
                return reportNodeHash_;
            }
            set
            {
                reportNodeHash_ = value;
            }
        }

        [XmlIgnore]
        public TreeItem TreeItem
        {
            get
            {
                return treeItem_;
            }

            set
            {
                // ItemID is not updated here, so assigning a different item leaves ItemID holding
                // the ID from construction or from loading.
                treeItem_ = value;

                if (null != treeItem_)
                {
                    // The hash is rebuilt on every non-null assignment, replacing any Hash set
                    // earlier; assigning null keeps the old hash.
                    reportNodeHash_ = new ReportNodeHash(treeItem_.Hashes);
                }
            }
        }

        public List<ReportBookmark> Bookmarks
        {
            get
            {
                return bookmarks_;
            }

            set
            {
                bookmarks_ = value;
            }
        }

        public List<ReportAttachment> Attachments
        {
            get
            {
                return attachments_;
            }

            set
            {
                attachments_ = value;
            }
        }

        /// <summary>
        /// Unlike ReportCell.Link there is no fallback to the title: an empty link stays empty.
        /// </summary>
        public string Link
        {
            get
            {
                return link_;
            }

            set
            {
                link_ = value;
            }
        }

        public override string ToString()
        {
            return title_;
        }

        public Settings ReportSettings
        {
            get
            {
                return reportSettings_;
            }
            set
            {
                reportSettings_ = value;
            }
        }

        public int ID
        {
            get
            {
                return id_;
            }
            set
            {
                id_ = value;
            }
        }

        public int ItemID
        {
            get
            {
                return itemId_;
            }
            set
            {
                itemId_ = value;
            }
        }

        /// <summary>
        /// Nothing in this class sets it when a node is added to Nodes; callers link each child to
        /// its parent.
        /// </summary>
        protected ReportTreeNode parent_;
        /// <summary>
        /// Ignored so the parent back-reference does not cause a cycle during serialization.
        /// </summary>
        [XmlIgnore]
        public ReportTreeNode Parent
        {
            get
            {
                return parent_;
            }

            set
            {
                parent_ = value;
            }
        }

        /// <summary>
        /// Only stored; nothing in this class computes it, and since it is not serialized it reads
        /// 0 after loading.
        /// </summary>
        protected int totalSumOfXmlTagsOfChildrens_;
        [XmlIgnore]
        public int TotalSumOfXmlTagsOfChildrens
        {
            get
            {
                return totalSumOfXmlTagsOfChildrens_;
            }

            set
            {
                totalSumOfXmlTagsOfChildrens_ = value;
            }
        }
    }
}
