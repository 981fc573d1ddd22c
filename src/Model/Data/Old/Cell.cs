namespace Model.Data.Old
{
    using System;

    /// <summary>
    /// Cell of a legacy row, holding the bytes its value was converted to.
    /// </summary>
    public class Cell : Data.Cell
    {
        protected Cell(DataType type, Byte[] data)
            : base(null, type)
        {
            data_ = data;
        }

        public static Cell FromData(DataType type, Byte[] data)
        {
            return new Cell(type, data);
        }

        /// <summary>
        /// Icon, properties and check state are not kept by legacy cells, and any access to them
        /// throws.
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
