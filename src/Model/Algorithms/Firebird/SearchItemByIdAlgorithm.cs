/*
 * Finds a tree item by its database ID in a Firebird-backed storage model. The stored path to that
 * ID is read from the database, and the item is returned only when the path passes through the
 * given root. Start and finish notifications bracket each search. The model can be replaced
 * through a write-only property before searching.
 */
using System;
using System.Collections.Generic;
using Model.Data.Storage.Firebird;
using Model.Data;

namespace Model.Algorithms.Firebird
{
    /// <summary>
    /// 
    /// </summary>
    public class SearchItemByIdAlgorithm : Algorithms.SearchItemByIdAlgorithm
    {
        /// <summary>
        /// 
        /// </summary>
        protected bool isAborted_;
        /// <summary>
        /// 
        /// </summary>
        private StorageModel model_;
        /// <summary>
        /// 
        /// </summary>
        /// <param name="model"></param>
        public SearchItemByIdAlgorithm(StorageModel model)
        {
            model_ = model;
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public override TreeItem Search(TreeItem root, int id)
        {
            OnStarted();
            try
            {
                // A null path means no stored path exists for the ID, and the method falls through
                // to return null.
                TreePath path = Data.Storage.Firebird.FirebirdCaseWrapper.GetTreePath(model_, id);
                if (path != null)
                {
                    List<int> nodesID = path.ToArray();
                    // Root acts only as a filter. For example, a path of IDs 1, 5, 9 with root ID
                    // 7 gives null.
                    if (nodesID.Contains(root.ID))
                    {
                        // Expansion starts at model_.Root, not at root, so the tree is opened
                        // along the whole stored path.
                        return model_.Root.ExpandPath(path) as TreeItem;
                    }
                }
            }
            finally
            {
                // This runs on every exit, including the early return and exceptions, so every
                // start is followed by a finish.
                OnFinished();
            }
            return null;
        }
        /// <summary>
        /// 
        /// </summary>
        public Model.Data.Storage.Firebird.StorageModel Model
        {
            set
            {
                model_ = value;
            }
        }
        /// <summary>
        /// 
        /// </summary>
        public override void Abort()
        {
            isAborted_ = true;
            OnAborted();
        }
    }
}
