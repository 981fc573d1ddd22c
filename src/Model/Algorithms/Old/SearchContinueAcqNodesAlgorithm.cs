/*
 * Counts tree items whose acquisition is incomplete in the old storage model. Count walks the tree
 * recursively, adding one for each item whose InternalInfo is present and has FullAcquired false.
 * Search throws.
 */
using System;
using System.Collections.Generic;
using Model.Data;
using Model.Data.Old;
using static GALRALIX.DatabaseModel.Common;
using GALRALIX.DatabaseModel.Database;
using Model.Data.Storage.Old;


namespace Model.Algorithms.Old
{
    public class SearchContinueAcqNodesAlgorithm : Model.Algorithms.SearchContinueAcqNodesAlgorithm
    {
        protected bool isAborted_;
        protected StorageModel model_;

        #region SearchContinueAcqNodesAlgorithm Members

        public override List<Model.Data.TreeItem> Search(Model.Data.TreeItem root)
        {
            throw new NotImplementedException();
        }

        public override int Count(Model.Data.TreeItem root)
        {
            return CheckChildsForConAcq(root);
        }

        /// <summary>
        /// Binary and table items are counted themselves, but their children are not visited. For
        /// example, a folder with two incomplete children, one of them a table holding one more
        /// incomplete item, gives 2.
        /// </summary>
        private int CheckChildsForConAcq(Model.Data.TreeItem root)
        {
            int result = 0 ;
            foreach (Model.Data.TreeItem item in root)
            {
                if ((item.InternalInfo != null) && (!item.InternalInfo.FullAcquired))
                {
                    result += 1;
                }
                if ((item.Meaning != Meaning.Binary) && (item.Meaning != Meaning.Table))
                {
                    result += CheckChildsForConAcq(item);
                }
            }
            return result;
        }

        public override void Abort()
        {
            isAborted_ = true;
        }

        public void SetModel(StorageModel model)
        {
            model_ = model;
        }
        #endregion
    }
}
