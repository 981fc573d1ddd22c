/*
 * A bookmark on a tree node of a Firebird case, which may point at one table row. The public
 * constructor writes a new bookmark to the database at once and keeps the ID it gets back. The
 * protected constructor, reached through FromData, rebuilds a bookmark from stored fields: it
 * finds the node through the model's search algorithm, picks the row value and loads its
 * properties. Setters for title, description, selection, node and properties raise a dirty flag
 * only when the value changes.
 */
using Model.Data.Storage.Firebird;

namespace Model.Data.Firebird
{
    /// <summary>
    /// 
    /// </summary>
    public class Bookmark : Data.Bookmark
    {
        #region	const
        /// <summary>
        /// 
        /// </summary>
        protected StorageModel model_;
        /// <summary>
        /// 
        /// </summary>
        protected bool isDirty_;
        /// <summary>
        /// 
        /// </summary>
        protected int rowID_ = -1;
        /// <summary>
        /// 
        /// </summary>
        protected int dsItemID_ = -1;

        /// <summary>
        /// 
        /// </summary>
        /// <param name="node"></param>
        /// <param name="title"></param>
        public Bookmark(StorageModel model, Data.TreeItem node, string title, Cell cell)
            : base(title)
        {
            model_ = model;
            // -1 is what reaches the database as the row ID when no cell is given.
            rowID_ = -1;
            dsItemID_ = node.ID;
            description_ = "";
            node_ = node;
            if (cell != null)
            {
                // The row ID is taken from the cell so that the stored bookmark points at that
                // row.
                rowID_ = (cell as Cell).RowID;
                value_ = cell;
            }
            // Every field is set before this call because AddBookmark receives the bookmark
            // itself. As a result, each object made by this constructor already has a database ID.
            id_ = FirebirdCaseWrapper.AddBookmark(model_, rowID_, dsItemID_, this);
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="id"></param>
        /// <param name="dsItemID"></param>
        /// <param name="idRow"></param>
        /// <param name="selectionBegin"></param>
        /// <param name="selectionEnd"></param>
        /// <param name="title"></param>
        /// <param name="description"></param>
        protected Bookmark(StorageModel model, int id,int dsItemID, int idRow, long selectionBegin, long selectionEnd,
            string title, string description)
            : base(title)
        {
            model_ = model;
            id_ = id;
            dsItemID_ = dsItemID;
            rowID_ = idRow;
            // The node is searched from the model's root, which expands the tree along the stored
            // path to dsItemID_.
            node_ = model_.Algorithms.SearchItemByIdAlgorithm.Search(model_.Root, dsItemID_);
            // Only table nodes give a value. Their rows are scanned for the one whose ID equals
            // idRow, and that row's first item becomes the value. For other nodes, or when no row
            // matches, value_ is left as it was.
            if (Meaning.Table == node_.Meaning)
            {
                Table table = node_ as Table;
                foreach (Data.Row row in table)
                {
                    if (idRow == row.ID)
                    {
                        value_ = row.ItemAt(0);
                        break;
                    }
                }
            }            
            description_ = description;
            selection_.Start = selectionBegin;
            selection_.End = selectionEnd;
            // Properties are read last, after the ID and the other fields are set, since
            // GetBookmarkProperty receives the bookmark itself.
            properties_ = FirebirdCaseWrapper.GetBookmarkProperty(model_, this);
        }
        #endregion
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public static Bookmark FromData(StorageModel model, int id, int dsItemID, int idRow, long selectionBegin,
            long selectionEnd, string title, string description)
        {
            return new Bookmark(model,id,dsItemID,idRow,selectionBegin, selectionEnd, title, description);
        }
        /// <summary>
        /// 
        /// </summary>
        public int RowID
        {
            get
            {
                 return rowID_;
            }
        }
        /// <summary>
        /// 
        /// </summary>
        public override Data.Properties Properties
        {
            get
            {
                return properties_;
            }
            set
            {
                // The setters compare with != before raising the dirty flag. That compares strings
                // by content and other types by reference or their own operator. No shown code
                // clears the flag.
                if (properties_ != value)
                {
                    isDirty_ = true;
                }
                properties_ = value;
            }
        }
        /// <summary>
        /// 
        /// </summary>
        public override bool CanFetchMore()
        {
            // A bookmark has nothing to fetch, so FetchMore always hands back null.
            return false;
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="model"></param>
        public override void FetchMore(out AbstractItemModel model)
        {
            model = null;
        }
        /// <summary>
        /// 
        /// </summary>
        public override AbstractItemModel Value
        {
            get
            {
                return value_;
            }
        }
        /// <summary>
        /// 
        /// </summary>
        public override Selection Selection
        {
            get
            {
                return selection_;
            }
            set
            {
                if (selection_ != value)
                {
                    isDirty_ = true;
                }
                selection_ = value;
            }
        }
        /// <summary>
        /// 
        /// </summary>
        public override string Title
        {
            get
            {
                return title_;
            }
            set
            {
                if (title_ != value)
                {
                    isDirty_ = true;
                }
                title_ = value;
            }
        }
        /// <summary>
        /// 
        /// </summary>
        public override string Description
        {
            get
            {
                return description_;
            }
            set
            {
                if (description_ != value)
                {
                    isDirty_ = true;
                }
                description_ = value;
            }
        }

        public override Data.TreeItem Node
        {
            get
            {
                return node_;
            }
            set
            {
                if (node_ != value)
                {
                    isDirty_ = true;
                }
                node_ = value;
            }
        }
        /// <summary>
        /// 
        /// </summary>
        public override void Commit()
        {
        }
    }
}
