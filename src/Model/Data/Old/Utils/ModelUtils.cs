/*
 * Adapts the base model utilities to the old storage model. Both significant-subitem counts throw
 * NotSupportedException, citing Counters. SetModel stores the StorageModel in a private field.
 */
using System;
using Model.Data.Storage.Old;


namespace Model.Data.Old.Utils
{
	/// <summary>
	/// Summary description for ModelUtils.
	/// </summary>
	public class ModelUtils : Model.Data.Utils.ModelUtils
	{
        public ModelUtils()
        {
        }

        public override int GetSignificantSubItems(Model.Data.TreeItem item)
        {
            throw new NotSupportedException("GetSignificantSubItems is not actual because of Counters");
        }

        public override int GetAllSignificantSubItems(Model.Data.TreeItem item)
        {
            throw new NotSupportedException("GetAllSignificantSubItems is not actual because of Counters");
        }

        /// <summary>
        /// Replaces any previously stored model; callers set it before using it.
        /// </summary>
        public void SetModel(StorageModel model)
        {
            this.model_ = model;
        }

        private StorageModel model_;
	}
}
