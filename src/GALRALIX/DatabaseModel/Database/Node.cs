using System;
using System.Xml.Serialization;
using GALRALIX.DatabaseModel.Collections;
using GALRALIX.DatabaseModel.Storage;
using Model.Data;

namespace GALRALIX.DatabaseModel.Database
{
    /// <summary>
    /// A node of the case tree. Each stored node has a storage of its own in the .pds, named by
    /// PhisicalName inside its parent's, and Wrapper opens it: it holds the node's streams
    /// (PhisicalName + ".types", ".properties", ".binary", and the grid under PhisicalName itself)
    /// and the storages of its children.
    /// </summary>
    public class Node : DataEntity
    {
        #region Fields
        private string title = string.Empty;
        private IconType nodeType;
        private string phisicalName = string.Empty;
        private IWrapper wrapper;
        private Disk.LDOStorage.Storage extStorage = new Disk.LDOStorage.Storage();
        private Node property;
        private Settings settings = new Settings();
        private NodesCollection nodes = new NodesCollection();
        private bool deleted;
        private DataEntity dataEntity;
        #endregion

        #region Methods
        public Node()
        {
        }

        public Node(string title)
        {
            this.title = title;
        }

        public Node(string title, IconType nodeType)
        {
            this.title = title;
            this.nodeType = nodeType;
        }

        public void Add(Node node)
        {
            node.parent = this;
            nodes.Add(node);
        }

        public bool IsGrid()
        {
            return dataEntity is GridValue;
        }

        public override string ToString()
        {
            return title;
        }
        #endregion

        #region Properties
        public string Title
        {
            get { return title; }
            set { title = value; }
        }

        public IconType NodeType
        {
            get { return nodeType; }
            set { nodeType = value; }
        }

        public string PhisicalName
        {
            get { return phisicalName; }
            set { phisicalName = value; }
        }

        [XmlIgnore]
        public IWrapper Wrapper
        {
            get { return wrapper; }
            set { wrapper = value; }
        }

        /// <summary>
        /// The .ldo of the case, shared by all nodes of a tree.
        /// </summary>
        [XmlIgnore]
        public Disk.LDOStorage.Storage ExtStorage
        {
            get { return extStorage; }
            set { extStorage = value; }
        }

        /// <summary>
        /// Node whose grid holds the stored Name/Value properties of this node.
        /// </summary>
        public Node Property
        {
            get { return property; }
            set { property = value; }
        }

        /// <summary>
        /// Kept in the view, not with the node.
        /// </summary>
        [XmlIgnore]
        public Settings Settings
        {
            get { return settings; }
            set { settings = value; }
        }

        public NodesCollection Nodes
        {
            get { return nodes; }
        }

        public bool Deleted
        {
            get { return deleted; }
            set { deleted = value; }
        }

        public DataEntity DataEntity
        {
            get { return dataEntity; }
            set { dataEntity = value; }
        }

        [XmlIgnore]
        public int SubItemsCount
        {
            get { return nodes.Count; }
        }
        #endregion

        /// <summary>
        /// What the ".types" stream keeps of a node: its title, type, id, deleted flag, and its
        /// value when it holds one (a grid has a stream of its own).
        /// </summary>
        public class Memento
        {
            public string Title;
            public IconType NodeType;
            public int Id;
            public bool Deleted;
            public Value Value;

            public Memento()
            {
            }

            public Memento(Node node)
            {
                Title = node.title;
                NodeType = node.nodeType;
                Id = node.id;
                Deleted = node.deleted;
                Value = node.dataEntity as Value;
            }

            public void SetTo(Node node)
            {
                node.title = Title;
                node.nodeType = NodeType;
                node.id = Id;
                node.deleted = Deleted;
                if (Value != null)
                {
                    Value.Node = node;
                    Value.parent = node;
                    node.dataEntity = Value;
                }
            }
        }
    }
}
