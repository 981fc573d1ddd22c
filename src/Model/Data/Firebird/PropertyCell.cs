/*
 * A string-typed property cell, stored in a Firebird case as a data row plus a property-cell row
 * that refers to it. The public constructors write the cell at once through Commit. FromData
 * rebuilds a cell from values already read, without touching the database. Icon, Properties and
 * CheckState throw NotSupportedException on both get and set.
 */
using System;
using Model.Data.Storage.Firebird;
namespace Model.Data.Firebird
{
    /// <summary>
    /// 
    /// </summary>
    public class PropertyCell : Data.PropertyCell
    {
        /// <summary>
        /// 
        /// </summary>
        protected StorageModel model_;
        /// <summary>
        /// 
        /// </summary>
        protected int idData_ = -1;

        #region	ctors

        /// <summary>
        /// 
        /// </summary>
        /// <param name="text"></param>
        public PropertyCell(StorageModel model, string text)
            :base(DataType.CString)
        {
            model_ = model;
            // SetData has to run before Commit so that the first write stores the text.
            SetData(text);
            Commit();
        }
        /// <summary>
        /// 
        /// </summary>
        public PropertyCell(StorageModel model)
            : base(DataType.CString)
        {
            model_ = model;
            Commit();
        }
        /// <summary>
        /// 
        /// </summary>
        protected PropertyCell()
            : base(DataType.CString)
        {
        }
        #endregion
        /// <summary>
        /// 
        /// </summary>
        /// <param name="id"></param>
        /// <param name="data_ID"></param>
        /// <param name="data"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static PropertyCell FromData(StorageModel model, int id, Int32 data_ID, byte[] data, DataType type)
        {
            // The parameterless constructor sets no model or IDs. The fields are filled directly
            // here, so no Commit runs and nothing is written.
            PropertyCell cell = new PropertyCell();
            cell.model_ = model;
            cell.id_ = id;
            cell.data_ = data;
            cell.dataType_ = type;
            cell.idData_ = data_ID;
            return cell;
        }
        #region Data.PropertyCell
        /// <summary>
        /// 
        /// </summary>
        public override IconType Icon
        {
            get
            {
                throw new NotSupportedException("Functionality is not supported for this type of Cell");
            }
            set
            {
                throw new NotSupportedException("Functionality is not supported for this type of Cell");
            }
        }
        /// <summary>
        /// 
        /// </summary>
        public override Data.Properties Properties
        {
            get
            {
                throw new NotSupportedException("Functionality is not supported for this type of Cell");
            }
            set
            {
                throw new NotSupportedException("Functionality is not supported for this type of Cell");
            }
        }
        /// <summary>
        /// 
        /// </summary>
        public override CheckState CheckState
        {
            get
            {
                throw new NotSupportedException("Functionality is not supported for this type of Cell");
            }
            set 
            {
                throw new NotSupportedException("Functionality is not supported for this type of Cell");
            }
        }
        /// <summary>
        /// 
        /// </summary>
        public void Commit()
        {
            // An id_ of -1 leads to an insert. The data row goes in first, and its returned ID is
            // passed to AddPropertyCell, so this order is required. Otherwise only the data row
            // keyed by idData_ is overwritten, and id_ stays the same.
            if (id_ == -1)
            {
                idData_ = FirebirdCaseWrapper.AddData(model_, -1, DataType, data_, DataCryptType.Crypt_Full_Final);
                id_ = FirebirdCaseWrapper.AddPropertyCell(model_, idData_);
            }
            else
            {
                // The update goes through model_.Connection, while both inserts take the model
                // itself.
                FirebirdCaseWrapper.UpdateData(model_.Connection, idData_, DataType, data_, DataCryptType.Crypt_Full_Final);
            }
        }
        #endregion
    }
}
