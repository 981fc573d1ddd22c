/*
 * Turns nodes, bookmarks and attachments from the older database model into items of the newer
 * model and appends them to lists passed in by the caller. GetChildren visits only the direct
 * children of a node. A child with a data entity becomes a Binary item or a Table item, depending
 * on the entity's type. A child without one becomes a tree item whose meaning comes from its node
 * type. Each item carries the child's sub-item count and check state.
 */
namespace Model.Data.Storage.Old
{
    using System.Collections.Generic;

    using Old = GALRALIX.DatabaseModel.Database;

    class OldModelWrapper
    {
        /// <summary>
        /// Results are appended, so earlier entries in result stay; a child whose data entity is
        /// neither a Value nor a GridValue adds nothing.
        /// </summary>
        public static void GetChildren(StorageModel model, GALRALIX.DatabaseModel.Database.Node node, Data.Old.TreeItem parent, ref List<AbstractItemModel> result)
        {

            foreach (Old.Node child in node.Nodes)
            {
                IconType icon = child.NodeType;
                CheckState state = GALRALIX.DatabaseModel.Common.Data.GetNodeState(child);
                if (child.DataEntity != null)
                {
                    if (child.DataEntity is Old.Value)
                    {

                        // Leaf data items report no private items; only container nodes count
                        // their child nodes.
                        Counters count = new Counters();
                        count.Items = child.SubItemsCount;
                        count.PrivateItems = 0;
                        TreeItem current = Data.Old.Binary.FromData(model, child, parent, child.Title, icon, Data.DataType.Binary, count, state);

                        result.Add(current);
                    }
                    else if (child.DataEntity is Old.GridValue)
                    {

                        // The column header is built from the child node and passed to the table
                        // item.
                        Data.Old.Header ch = new Data.Old.Header(child);

                        Counters count = new Counters();
                        count.Items = child.SubItemsCount;
                        count.PrivateItems = 0;
                        TreeItem current = Data.Old.Table.FromData(model, child, parent, ch, child.Title, icon, Data.DataType.Table, count, state);

                        result.Add(current);
                    }
                }
                else
                {
                    // Container nodes default to the Table meaning; only the SingleValue node type
                    // makes them a DataList.
                    Meaning meaning = Meaning.Table;
                    if (child.NodeType == IconType.SingleValue)
                    {
                        meaning = Meaning.DataList;
                    }
                    Counters count = new Counters();
                    count.Items = child.SubItemsCount;
                    // Private items count the direct child nodes, for example 3 for a folder with
                    // three subnodes.
                    count.PrivateItems = child.Nodes.Count;
                    // Here the id passed is the id of the node being walked, which is the parent
                    // of the child.
                    TreeItem current = Data.Old.TreeItem.FromData(model, child, parent, node.id, child.Title, meaning, Data.DataType.Common, icon, count, state);
                    result.Add(current);
                }
            }
        }

        /// <summary>
        /// Appends one bookmark per bookmark of the case's view.
        /// </summary>
        public static void GetBookmarks(StorageModel model, ref List<Bookmark> result)
        {
            foreach (Old.Bookmark bookmark in GALRALIX.DatabaseModel.Common.View.GetBookmarks())
                result.Add(Data.Old.Bookmark.FromData(model, bookmark));
        }

        /// <summary>
        /// Appends one attachment per attachment of the case's view.
        /// </summary>
        public static void GetAttachments(ref List<Attachment> result)
        {
            foreach (Old.Attachment attachment in GALRALIX.DatabaseModel.Common.View.Attachments)
                result.Add(Data.Old.Attachment.FromData(attachment));
        }
    }
}
