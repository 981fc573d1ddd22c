using System.Collections.Generic;
using Model.Data;
using Model.Data.Storage.Firebird;

namespace Model.Algorithms.Firebird
{
    /// <summary>
    /// Finds the checked nodes under a branch of the model, the branch itself included.
    /// </summary>
    public class SearchCheckedNodesAlgorithm : Algorithms.SearchCheckedNodesAlgorithm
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
        public SearchCheckedNodesAlgorithm(StorageModel model)
        {
            model_ = model;
        }
        /// <summary>
        /// Walks the tree as it is in memory, so check states not yet saved are found too.
        /// </summary>
        public override List<TreeItem> Search(TreeItem root)
        {
            OnStarted();
            isAborted_ = false;
            List<TreeItem> list = new List<TreeItem>();
            Search(root, list);
            OnFinished();
            return list;
        }
        /// <summary>
        /// Tables and binaries are leaves of the tree.
        /// </summary>
        private void Search(TreeItem item, List<TreeItem> list)
        {
            if (CheckState.Checked == item.CheckState)
                list.Add(item);
            if (item is Table || item is Binary)
                return;
            foreach (AbstractItemModel child in item)
            {
                if (isAborted_)
                    return;
                Search(child as TreeItem, list);
            }
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="model"></param>
        public void SetModel(StorageModel model)
        {
            model_ = model;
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
