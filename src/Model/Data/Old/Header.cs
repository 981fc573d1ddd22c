/*
 * Builds the column header of a legacy grid on demand from the GridValue of a database node. The
 * column count is always read from the grid itself, while the Column objects are created by
 * FetchMore in one pass and cached in columns_. ItemAt and enumeration both trigger that pass.
 * Each column's data type is taken from the value in the grid's first row and mapped to a
 * ColumnType, and String is the default when the grid has no rows.
 */
using System;
using System.Collections.Generic;

using GALRALIX.DatabaseModel.Database;
using GALRALIX.DatabaseModel.Collections;

namespace Model.Data.Old
{
    /// <summary>
    /// Legacy grid header whose columns come from the node's grid. Icon, properties and check state
    /// are not supported and throw.
    /// </summary>
    public class Header : Model.Data.Header
    {
        /// <summary>
        /// Handed to each HeaderEnumerator that GetCustomEnumerator creates.
        /// </summary>
        protected int tableID_;
        protected GALRALIX.DatabaseModel.Database.Node node_;

        /// <summary>
        /// Nothing is read from the node here. The count and fetch members later expect its
        /// DataEntity to be a GridValue.
        /// </summary>
        public Header( GALRALIX.DatabaseModel.Database.Node node )
            : base( null )
        {
            node_ = node;
        }

        public override void AddColumn( Model.Data.Column column )
        {
            columns_.Add( column );
        }

        public override Model.Data.Column ItemAt( int index )
        {
            // Any valid index triggers a fetch, which builds the column list once.
            if( index >= 0 && index < SubItemsCount )
            {
                AbstractItemModel model = null;
                FetchMore( out model );
            }
            // An index outside the grid's columns skips the fetch and goes straight to columns_.
            return columns_[ index ];
        }

        public override int SubItemsCount
        {
            get
            {
                // Counts the grid's columns, not the built ones. If DataEntity is not a GridValue,
                // the as cast yields null and reading Columns throws NullReferenceException.
                return ( node_.DataEntity as GridValue ).Columns.Count;
            }
        }

        public override IconType Icon
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public override Model.Data.Properties Properties
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public override Model.Data.CheckState CheckState
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public override bool CanFetchMore()
        {
            // True while fewer columns are built than the grid has, for example 0 of 4 before the
            // first fetch.
            return columns_.Count < SubItemsCount;
        }

        public override void FetchMore( out AbstractItemModel model )
        {
            // When the built count matches the grid, nothing is rebuilt and the last column is
            // handed back, for example columns_[3] of 4. A fresh build hands back columns_[0]
            // instead.
            if( columns_.Count == SubItemsCount )
            {
                if( columns_.Count > 0 )
                    model = columns_[ columns_.Count - 1 ];
                else
                    model = null;
                return;
            }
            // Any other count, below or above the grid's, leads to a rebuild from scratch, so
            // columns appended earlier through AddColumn do not survive it.
            columns_.Clear();
            ColumnsCollection cc = ( node_.DataEntity as GridValue ).Columns;
            RowsCollection rowsColl = ( node_.DataEntity as GridValue ).Rows;
            for( int i = 0 ; i < cc.Count ; i++ )
            {
                DataType dt = DataType.String;
                // Each column's type comes from the first row's value; with no rows every column
                // is treated as a string.
                if( rowsColl.Count != 0 )
                    dt = GALRALIX.DatabaseModel.Common.Data.ConvertType( rowsColl[ 0 ].Values[ i ].Type );
                ColumnType ct = ColumnType.Column;
                // Types that are not listed keep the generic column type.
                switch( dt )
                {
                    case DataType.String:
                        break;
                    case DataType.Number:
                        ct = ColumnType.Number;
                        break;
                    case DataType.Date:
                        ct = ColumnType.Date;
                        break;
                    case DataType.Image:
                        ct = ColumnType.Image;
                        break;
                }
                // The grid column's title becomes the header cell of the new column.
                Model.Data.Column cell = new Column( node_, new PropertyCell( cc[ i ].Title ), ct );
                columns_.Add( cell );
            }
            if( columns_.Count > 0 )
                model = columns_[ 0 ];
            else
                model = null;
        }

        protected override IEnumerator<Model.Data.Column> GetCustomEnumerator()
        {
            // With no grid columns the plain enumerator over the cached list is used, and no
            // fetching happens.
            if( SubItemsCount == 0 )
                return columns_.GetEnumerator();
            else
                return new HeaderEnumerator( this , tableID_, ref columns_ );
        }
    }
}
