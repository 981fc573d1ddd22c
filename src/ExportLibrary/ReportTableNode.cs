/*
 * Wraps model table and property data in XML-serializable report objects. A table node copies a
 * Table item's header into columns and each model row into a row of value cells. A properties
 * object turns each key/value property pair into a two-cell row whenever its Rows are read, then
 * appends any rows added by hand. Cells keep the source model cell for text and stream output and
 * carry a sort tag, which for date cells is a millisecond count. Cells, columns, rows and nodes
 * draw an ID from IDGenerator in each constructor, including the parameterless ones the serializer
 * uses, and a stored ID can then replace it.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using Model.Data;

namespace ExportLibrary
{
    /// <summary>
    /// A single value in a report table, holding a display title, a link and a sort tag; when built
    /// from a model cell it also keeps that cell for text and stream output.
    /// </summary>
    [Serializable]
    [XmlType(TypeName = "Value")]
    public class ReportCell
    {
        protected int id_ = -1;
        protected string link_ = String.Empty;
        protected string title_ = String.Empty;
        protected string tag_ = String.Empty;
        /// <summary>
        /// Null for cells built from a title alone and after XML loading, since Cell is not
        /// serialized; ToString and ToStream then fall back to the title and an empty stream.
        /// </summary>
        protected Cell cell_;
        protected DataType type_;
        protected const int TICKS_IN_MILLISECOND_ = 10000;

        public ReportCell()
        {
            id_ = IDGenerator.Next();
        }

        /// <summary>
        /// Reads cell.DataType at once, so a null cell throws here. For types other than DateTime
        /// the tag stays empty and the Tag property reports "0".
        /// </summary>
        public ReportCell(string title, Cell cell)
        {
            id_ = IDGenerator.Next();

            title_ = title;
            link_ = title_;

            type_ = cell.DataType;

            // The tag holds the date as milliseconds since 1970-01-01, so it can be sorted
            // numerically. Example: 1970-01-02 gives 86400000. Text that does not parse gives "0".
            if (type_ == DataType.DateTime)
            {
                DateTime epoch = new DateTime(1970, 1, 1);
                DateTime parsedDate;

                // Parsing follows the current culture's date formats.
                if (DateTime.TryParse(title_, out parsedDate))
                {
                    DateTime date = DateTime.Parse(title_);

                    // A date before the epoch gives a negative count: 1969-12-31 yields -86400000.
                    long elapsedTicks = date.Ticks - epoch.Ticks;

                    // Ticks are 100 ns each, so 10000 ticks make one millisecond; integer division
                    // drops any remainder below a millisecond.
                    long milliseconds = elapsedTicks / TICKS_IN_MILLISECOND_;

                    tag_ = milliseconds.ToString();
                }
                else
                {
                    tag_ = "0";
                }
            }

            cell_ = cell;
        }

        /// <summary>
        /// No cell is kept, so ToString returns the title and ToStream returns Stream.Null; the tag
        /// is fixed at "0".
        /// </summary>
        public ReportCell(string title)
        {
            id_ = IDGenerator.Next();

            title_ = title;
            link_ = title_;
            tag_ = "0";
            type_ = DataType.ASCIIC;
        }

        public string Title
        {
            get
            {
                return title_;
            }
            set
            {
                title_ = value;
            }
        }

        public DataType Type
        {
            get
            {
                return type_;
            }
            set
            {
                type_ = value;
            }
        }

        /// <summary>
        /// An empty or null link falls back to the title.
        /// </summary>
        public string Link
        {
            get
            {
                if (null == link_ || link_ == String.Empty)
                {
                    return title_;
                }
                else
                {
                    return link_;
                }
            }
            set
            {
                link_ = value;
            }
        }

        public int ID
        {
            get
            {
                return id_;
            }
            set
            {
                id_ = value;
            }
        }

        /// <summary>
        /// Never returns empty: a missing tag reads as "0".
        /// </summary>
        public string Tag
        {
            get
            {
                if (null == tag_ || tag_ == String.Empty)
                {
                    return "0";
                }
                return tag_;
            }
            set
            {
                tag_ = value;
            }
        }

        [XmlIgnore]
        public Cell Cell
        {
            get { return cell_; }
        }

        public System.IO.Stream ToStream()
        {
            if (null != cell_)
            {
                return cell_.ToStream();
            }

            // Stream.Null is returned rather than null, so callers can read it without a null
            // check.
            return System.IO.Stream.Null;
        }

        public override string ToString()
        {
            return (null == cell_) ? title_ : cell_.ToString();
        }
    }

    [Serializable]
    [XmlType(TypeName = "Column")]
    [XmlInclude(typeof(ReportCell))]
    public class ReportColumn : ReportCell
    {
        /// <summary>
        /// The implicit base constructor has already drawn an ID; this line draws a second one and
        /// replaces it.
        /// </summary>
        public ReportColumn()
        {
            id_ = IDGenerator.Next();
        }

        public ReportColumn(string title, Cell cell)
            : base(title, cell)
        {
        }

        public ReportColumn(string title)
            : base(title)
        {
            type_ = DataType.ASCIIC;
        }

        /// <summary>
        /// This hides the base ID, but reads and writes the same field.
        /// </summary>
        public int ID
        {
            get
            {
                return id_;
            }
            set
            {
                id_ = value;
            }
        }

        public override string ToString()
        {
            return base.ToString();
        }
    }

    /// <summary>
    /// Holds cells in column order plus an optional text row ID; rows built with the parameterless
    /// constructor keep an empty RowID.
    /// </summary>
    [Serializable]
    [XmlType(TypeName = "Row")]
    public class ReportRow
    {
        private int id_ = -1;
        private string rowID_ = String.Empty;
        private List<ReportCell> cells_ = new List<ReportCell>();

        public ReportRow()
        {
            id_ = IDGenerator.Next();
        }

        /// <summary>
        /// Produces row IDs such as "Row7", the same form bookmarks use in LinkItemID.
        /// </summary>
        public ReportRow(int rowID)
        {
            id_ = IDGenerator.Next();
            rowID_ = "Row" + rowID.ToString();
        }

        public List<ReportCell> Values
        {
            get { return cells_; }
        }

        public int ID
        {
            get
            {
                return id_;
            }
            set
            {
                id_ = value;
            }
        }

        public string RowID
        {
            get
            {
                return rowID_;
            }
            set
            {
                rowID_ = value;
            }
        }
    }

    [Serializable]
    [XmlType(TypeName = "GridValue")]
    public class ReportTableNode : ReportTreeNode
    {
        private List<ReportRow> rows_ = new List<ReportRow>();
        private List<ReportColumn> columns_ = new List<ReportColumn>();
        /// <summary>
        /// Marked XmlIgnore on its property, so it reads false after loading and is set only by
        /// callers.
        /// </summary>
        private bool isPropertiesTable_;

        public ReportTableNode()
        {
            id_ = IDGenerator.Next();
        }

        /// <summary>
        /// Copies the header and every row of a Table tree item. Any other item type yields empty
        /// columns and rows.
        /// </summary>
        public ReportTableNode(string title, IconType icon, TreeItem treeItem)
            : base(title, icon, Meaning.Table, treeItem)
        {
            // Tree items that are not a Table leave both lists empty, but the node still carries
            // Meaning.Table.
            Table table = treeItem as Table;
            if (null != table)
            {
                foreach (Column column in table.Header)
                {
                    // Each column's title is its header cell's text, and the cell is kept for
                    // later streaming.
                    columns_.Add(new ReportColumn(column.Cell.ToString(), column.Cell));
                }

                foreach (AbstractItemModel model in table)
                {
                    // This cast throws if the table yields a model that is not a Row.
                    Row row = (Row)model;
                    // The model row's numeric ID becomes a RowID such as "Row7".
                    ReportRow aRow = new ReportRow(row.ID);
                    foreach (Cell cell in row)
                    {
                        aRow.Values.Add(new ReportCell(cell.ToString(), cell));
                    }
                    rows_.Add(aRow);
                }

            }           
        }

        public void AddRow(ReportRow row)
        {
            rows_.Add(row);
        }

        /// <summary>
        /// The setter replaces the whole list, so rows added earlier through AddRow stay with the
        /// old list.
        /// </summary>
        public List<ReportRow> Rows
        {
            get
            {
                return rows_;
            }

            set
            {
                rows_ = value;
            }
        }

        public List<ReportColumn> Columns
        {
            get
            {
                return columns_;
            }

            set
            {
                columns_ = value;
            }
        }

        [XmlIgnore]
        public bool IsPropertiesTable
        {
            get
            {
                return isPropertiesTable_;
            }
            set
            {
                isPropertiesTable_ = value;
            }
        }
    }

    [Serializable]
    [XmlType(TypeName = "Binary")]
    public class ReportBinaryNode : ReportTreeNode
    {
        public ReportBinaryNode()
        {
            id_ = IDGenerator.Next();
        }

        /// <summary>
        /// Only the meaning is fixed here; an undefined icon stays undefined, since the base
        /// constructor supplies defaults for tables and folders alone.
        /// </summary>
        public ReportBinaryNode(string title, IconType icon, TreeItem treeItem)
            : base(title, icon, Meaning.Binary, treeItem)
        {
        }
    }

    /// <summary>
    /// Turns a model properties collection into two-column rows, key then value, followed by extra
    /// rows that callers append.
    /// </summary>
    [Serializable]
    [XmlType(TypeName = "Property")]
    public class ReportProperties
    {
        /// <summary>
        /// Both fields are private, so they reach the XML only through the Rows getter.
        /// </summary>
        private Properties props_;
        private List<ReportRow> listForAdditionalProps_;

        public ReportProperties()
        {
        }

        /// <summary>
        /// A null collection leaves props_ unset, and Rows then holds only the added rows.
        /// </summary>
        public ReportProperties(Properties props)
        {
            if (null != props)
            {
                props_ = props;
            }
        }

        /// <summary>
        /// Builds a fresh list on every read: property pairs first, then rows added through AddRow.
        /// Edits to the returned list are lost.
        /// </summary>
        public List<ReportRow> Rows
        {
            get
            {
                List<ReportRow> rows = new List<ReportRow>();

                if (null != props_)
                {
                    foreach (KeyValuePair<PropertyCell, PropertyCell> pair in props_)
                    {
                        // Rows and cells are created anew on each read, so their IDs differ
                        // between reads, while the added rows are the same objects every time.
                        ReportRow row = new ReportRow();
                        row.Values.Add(new ReportCell(pair.Key.ToString(), pair.Key));
                        row.Values.Add(new ReportCell(pair.Value.ToString(), pair.Value));
                        rows.Add(row);
                    }
                }

                if (null != listForAdditionalProps_)
                {
                    foreach (ReportRow row in listForAdditionalProps_)
                    {
                        rows.Add(row);
                    }
                }

                return rows;
            }
        }

        /// <summary>
        /// The extra-rows list is created on first use.
        /// </summary>
        public void AddRow(ReportRow row)
        {
            if (null == listForAdditionalProps_)
            {
                listForAdditionalProps_ = new List<ReportRow>();
            }

            listForAdditionalProps_.Add(row);
        }
    }
}
