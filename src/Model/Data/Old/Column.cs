using System;

using NodeModel = GALRALIX.DatabaseModel.Database.Node;

namespace Model.Data.Old
{
    /// <summary>
    /// Column of a legacy grid: its header cell and column type.
    /// </summary>
    public class Column : Model.Data.Column
    {
        protected NodeModel node_;
        protected PropertyCell cell_;

        public Column( NodeModel node, PropertyCell cell, ColumnType type )
            : base( cell.DataType, type )
        {
            node_ = node;
            cell_ = cell;
        }

        public override Model.Data.PropertyCell Cell
        {
            get { return cell_; }
        }

        public override ColumnType ColumnType
        {
            get { return columnType_; }
        }

        /// <summary>
        /// A column is not a tree node, so these members throw NotSupportedException.
        /// </summary>
        public override IconType Icon
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public override Model.Data.Properties Properties
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public override CheckState CheckState
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }
    }
}
