/*
 * Finds the tree item for a numeric id in the old storage model in two steps. It resolves the id
 * to a Node with Common.Data.FindNode, starting at the root's node. It then walks the tree items
 * depth-first for the one wrapping that same Node reference. Search raises started and finished
 * notifications around the work, and Abort sets a flag and raises the aborted notification.
 */
using System;
using Model.Data;
using GALRALIX.DatabaseModel.Database;
using static GALRALIX.DatabaseModel.Common;
using Model.Data.Old;
using Model.Data.Storage.Old;


namespace Model.Algorithms.Old
{
    public class SearchItemByIdAlgorithm : Model.Algorithms.SearchItemByIdAlgorithm
    {
        protected bool isAborted_;
        protected StorageModel model_;

        #region SearchItemByIdAlgorithm Members

        public override Model.Data.TreeItem Search(Model.Data.TreeItem root, int id)
        {
            Model.Data.TreeItem result = null;
            OnStarted();
            try
            {
                // The root must be an old-model TreeItem, since its Node is the starting point of
                // the id lookup.
                Node node = (root as Model.Data.Old.TreeItem).Node;
                Node foundNode = GALRALIX.DatabaseModel.Common.Data.FindNode(id, node);

                result = FindNode(root, foundNode);
            }
            finally
            {
                // Runs in finally, so listeners are told the search ended even when the lookup or
                // the walk throws.
                OnFinished();
            }
            

            return result;
        }

        public override void Abort()
        {
            isAborted_ = true;
            OnAborted();
        }

        public void SetModel(StorageModel model)
        {
            model_ = model;
        }
        
        #endregion

        /// <summary>
        /// Depth-first search by node reference. Bookmark, place, property, root, data-list and
        /// folder items have children to visit; binaries and tables are leaves. Any other meaning
        /// throws.
        /// </summary>
        private Model.Data.TreeItem FindNode(Model.Data.TreeItem root, Node oldNode)
        {
            Model.Data.TreeItem result = null;
            switch (root.Meaning)
            {
                case Meaning.Bookmark:
                case Meaning.ItemPlace:
                case Meaning.Property:
                case Meaning.INDIVIDUALLY:
                case Meaning.DataList:
                    if ((root as Model.Data.Old.TreeItem).Node == oldNode)
                    {
                        result = root;
                        // This break leaves the switch, so a matching root is returned without
                        // visiting its children.
                        break;
                    }

                    // Children are searched in order and the first hit is returned at once, so
                    // later siblings are not visited.
                    foreach (Model.Data.TreeItem item in root)
                    {
                        result = FindNode(item, oldNode);
                        if (result != null)
                            return result;
                    }
                    break;
                case Meaning.Binary:
                    if ((root as Model.Data.Old.Binary).Node == oldNode)
                    {
                        result = root;
                    }
                    break;
                case Meaning.Table:
                    // Folders are shown with the table meaning too.
                    if (root is Model.Data.Old.TreeItem)
                        goto case Meaning.Property;
                    // Only tables that are not TreeItems reach here; they match by their own node
                    // and have no children to search.
                    if ((root as Model.Data.Old.Table).Node == oldNode)
                    {
                        result = root;
                    }
                    break;
                default:
                    throw new NotImplementedException();
            }

            return result;
        }
    }
}
