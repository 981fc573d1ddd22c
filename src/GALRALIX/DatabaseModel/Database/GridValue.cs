using System;
using GALRALIX.DatabaseModel.Collections;
using Model.Data.Collections;

namespace GALRALIX.DatabaseModel.Database
{
    /// <summary>
    /// A table of values: columns, and rows whose values follow the order of the columns.
    /// </summary>
    public class GridValue : DataEntity
    {
        private ColumnsCollection columns = new ColumnsCollection();
        private RowsCollection rows = new RowsCollection();

        public GridValue()
        {
            // Rows get the grid as parent however they come in, by AddRow or by the XML reader,
            // since the row indexer by column looks the column up in the parent.
            rows.Inserted += new CollectionWithEvents<Row>.CollectionChange(rows_Inserted);
        }

        public GridValue(Node node) : this()
        {
            parent = node;
        }

        public ColumnsCollection Columns
        {
            get { return columns; }
        }

        public RowsCollection Rows
        {
            get { return rows; }
        }

        public Column AddColumn(string title)
        {
            Column column = new Column(title);
            column.parent = parent;
            columns.Add(column);
            return column;
        }

        public Row AddRow()
        {
            Row row = new Row();
            rows.Add(row);
            return row;
        }

        /// <summary>
        /// Appends the value to the row, so the values of a row are added in column order.
        /// </summary>
        public void AddValue(Column column, Row row, object data, DataType type)
        {
            Value value = new Value(data, type, parent as Node);
            value.parent = row;
            row.AddValue(value);
        }

        public Value GetValue(Column column, Row row)
        {
            return row[column];
        }

        private void rows_Inserted(int index, Row row)
        {
            row.parent = this;
        }
    }
}
