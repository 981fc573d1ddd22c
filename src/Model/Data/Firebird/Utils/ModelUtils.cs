/*
 * Model helpers for a Firebird case. Sub-item counts for a tree item are queried from the database
 * through the model given to SetModel, so SetModel must be called before the count methods. Static
 * helpers switch a database between read-only and read-write through the Firebird services API and
 * choose an icon for a sorter category.
 */
using System;
using System.Diagnostics;
using FirebirdSql.Data.Services;
using Model.Data.Sorter;
namespace Model.Data.Firebird.Utils
{
    /// <summary>
    /// 
    /// </summary>
    public class ModelUtils : Data.Utils.ModelUtils
    {
        /// <summary>
        /// 
        /// </summary>
        private Storage.Firebird.StorageModel model_;
        /// <summary>
        /// 
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public override int GetSignificantSubItems(Data.TreeItem item)
        {
            // Only the item's ID is passed, so the count comes from the database, not from the
            // loaded tree.
            return Data.Storage.Firebird.FirebirdCaseWrapper.GetSubItemsCountForTreeItem(model_, item.ID);
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public override int GetAllSignificantSubItems(Data.TreeItem item)
        {
            return Data.Storage.Firebird.FirebirdCaseWrapper.GetAllSubItemsCountForTreeItem(model_, item.ID);
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="readOnly"></param>
        public static void SetAccessMode(string connectionString, bool readOnly)
        {
            // Any exception is written to the trace and swallowed. Callers get no sign of whether
            // the mode changed.
            try
            {
                FbConfiguration configuration = new FbConfiguration();
                configuration.ConnectionString = connectionString;
                // true makes the database read-only, false makes it read-write.
                configuration.SetAccessMode(readOnly);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
            }
        }
        /// <summary>
         /// 
        /// </summary>
        /// <param name="categoryType"></param>
        /// <returns></returns>
        public static IconType GetBinaryIcon(Model.Data.Sorter.CategoryType categoryType)
        {
            // For example, Pictures gives LongImage and Unset gives RemoteBinary. Any category not
            // listed here falls to Binary.
            switch (categoryType)
            {
                case Model.Data.Sorter.CategoryType.Pictures:
                    return IconType.LongImage;
                case Model.Data.Sorter.CategoryType.Sounds:
                    return IconType.HiddenBinary;
                case Model.Data.Sorter.CategoryType.Unset:
                    return IconType.RemoteBinary;
                default:
                    return IconType.Binary;
            }
        }
        public void SetModel(Model.Data.Storage.Firebird.StorageModel model)
        {
            model_ = model;
        }
    }
}
