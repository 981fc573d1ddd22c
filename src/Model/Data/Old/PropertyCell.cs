/*
 * A text-typed cell built either from a string, stored as UTF-16 bytes, or through FromData from
 * raw bytes carrying its own id, data id and type; icon, properties and check state throw
 * NotSupportedException on both get and set.
 */
namespace Model.Data.Old
{
    using System;
    using GALRALIX.DatabaseModel.Database;
    using System.Text;

    public class PropertyCell : Data.PropertyCell
    {
        /// <summary>
        /// Stays -1 for cells built from a string; only FromData sets a real data id.
        /// </summary>
        protected Int32 idData_ = -1;

        public PropertyCell(string text)
            : base(DataType.Text)
        {
            // Encoding.Unicode is UTF-16 little-endian, two bytes per character, so "ab" becomes 4
            // bytes.
            data_ = Encoding.Unicode.GetBytes(text);            
        }

        protected PropertyCell()
            : base(DataType.Text)
        {
        }

        /// <summary>
        /// The type passed here replaces the Text type set by the base constructor, so a cell from
        /// this factory can hold any data type; the byte array reference is stored, not copied, so
        /// later changes to the caller's array show in the cell.
        /// </summary>
        public static PropertyCell FromData(Int32 id, Int32 data_ID, Byte[] data, DataType type)
        {
            PropertyCell cell = new PropertyCell();
            cell.id_ = id;
            cell.data_ = data;
            cell.dataType_ = type;
            cell.idData_ = data_ID;
            return cell;
        }

        public override void SetData(string data)
        {
            base.SetData(data);
        }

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
    }
}
