// Stands in for Microsoft.Office.Interop.Excel: a block of cells, and its font, fill and borders.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// A block of cells on a sheet; its Columns and Rows views differ only in what Count counts.
    /// </summary>
    public class Range : ComObject
    {
        private const int cells_ = 0, columns_ = 1, rows_ = 2;
        private Sheet sheet_;
        private int view_;

        internal Range(Sheet sheet, int row, int column, int lastRow, int lastColumn)
            : this(sheet, row, column, lastRow, lastColumn, cells_)
        {
        }

        private Range(Sheet sheet, int row, int column, int lastRow, int lastColumn, int view)
        {
            sheet_ = sheet;
            Row = row;
            Column = column;
            LastRow = lastRow;
            LastColumn = lastColumn;
            view_ = view;
        }

        public int Row { get; private set; }
        public int Column { get; private set; }
        internal int LastRow { get; private set; }
        internal int LastColumn { get; private set; }

        /// <summary>
        /// The cell at the given 1-based offsets from the block's first cell; setting it writes the
        /// value's text into that cell.
        /// </summary>
        public object this[object RowIndex, object ColumnIndex]
        {
            get
            {
                int row = Row + Convert.ToInt32(RowIndex) - 1, column = Column + Convert.ToInt32(ColumnIndex) - 1;
                return new Range(sheet_, row, column, row, column);
            }
            set
            {
                int key = Sheet.Key(Row + Convert.ToInt32(RowIndex) - 1, Column + Convert.ToInt32(ColumnIndex) - 1);
                if (value == null)
                    sheet_.Values.Remove(key);
                else
                    sheet_.Values[key] = Convert.ToString(value, CultureInfo.CurrentCulture);
            }
        }

        public object NumberFormat
        {
            set { Format(s => s.Format = Convert.ToString(value)); }
        }

        public Font Font
        {
            get { return new Font(this); }
        }

        public Interior Interior
        {
            get { return new Interior(this); }
        }

        public Borders Borders
        {
            get { return new Borders(this); }
        }

        public Range Columns
        {
            get { return new Range(sheet_, Row, Column, LastRow, LastColumn, columns_); }
        }

        public Range Rows
        {
            get { return new Range(sheet_, Row, Column, LastRow, LastColumn, rows_); }
        }

        public int Count
        {
            get
            {
                int columns = LastColumn - Column + 1, rows = LastRow - Row + 1;
                return view_ == columns_ ? columns : view_ == rows_ ? rows : columns * rows;
            }
        }

        /// <summary>
        /// The width of the block's first column, in characters; setting it sets every column's.
        /// </summary>
        public double ColumnWidth
        {
            get { return sheet_.Width(Column); }
            set
            {
                for (int column = Column; column <= LastColumn; ++column)
                    sheet_.Widths[column] = value;
            }
        }

        public bool WrapText
        {
            set { Format(s => s.Wrap = value); }
        }

        public void Select()
        {
            sheet_.SelectedRow = Row;
            sheet_.SelectedColumn = Column;
        }

        /// <summary>
        /// Sets each column of the block as wide as its longest text line in the block, estimated
        /// from the character count, the font size (against the 10 point default font) and bold.
        /// Columns with no text in the block keep their width.
        /// </summary>
        public void AutoFit()
        {
            Dictionary<int, double> fitted = new Dictionary<int, double>();
            foreach (KeyValuePair<int, string> cell in sheet_.Values)
            {
                int row = cell.Key / Sheet.MaxColumns + 1, column = cell.Key % Sheet.MaxColumns + 1;
                if (row < Row || row > LastRow || column < Column || column > LastColumn)
                    continue;
                Style style = sheet_.StyleAt(row, column);
                int length = 0;
                foreach (string line in cell.Value.Split('\n'))
                    length = Math.Max(length, line.Length);
                double width = length * (style.Size > 0 ? style.Size / 10 : 1) * (style.Bold ? 1.1 : 1) + 1;
                double current;
                if (!fitted.TryGetValue(column, out current) || width > current)
                    fitted[column] = Math.Min(width, 255);
            }
            foreach (KeyValuePair<int, double> width in fitted)
                sheet_.Widths[width.Key] = width.Value;
        }

        /// <summary>
        /// Draws the block's outline in the given weight (continuous, automatic colour).
        /// </summary>
        public void BorderAround(object LineStyle, XlBorderWeight Weight, XlColorIndex ColorIndex, object Color)
        {
            Edge(Row, Column, Row, LastColumn, Style.Top, old => Weight);
            Edge(LastRow, Column, LastRow, LastColumn, Style.Bottom, old => Weight);
            Edge(Row, Column, LastRow, Column, Style.Left, old => Weight);
            Edge(Row, LastColumn, LastRow, LastColumn, Style.Right, old => Weight);
        }

        internal void Format(Action<Style> apply)
        {
            Format(Row, Column, LastRow, LastColumn, apply);
        }

        /// <summary>
        /// Sets one edge of every cell in a block; weight gives the new weight from the old one.
        /// </summary>
        internal void Edge(int row, int column, int lastRow, int lastColumn, int edge, Func<XlBorderWeight?, XlBorderWeight> weight)
        {
            Format(row, column, lastRow, lastColumn, s => s.Edges[edge] = weight(s.Edges[edge]));
        }

        private void Format(int row, int column, int lastRow, int lastColumn, Action<Style> apply)
        {
            sheet_.Rules.Add(new Rule { Row = row, Column = column, LastRow = lastRow, LastColumn = lastColumn, Apply = apply });
        }
    }

    public class Font : ComObject
    {
        private Range range_;

        internal Font(Range range)
        {
            range_ = range;
        }

        public bool Bold
        {
            set { range_.Format(s => s.Bold = value); }
        }

        /// <summary>
        /// The size in points, as a number or its text.
        /// </summary>
        public object Size
        {
            set { range_.Format(s => s.Size = Convert.ToDouble(value, CultureInfo.InvariantCulture)); }
        }
    }

    public class Interior : ComObject
    {
        private Range range_;

        internal Interior(Range range)
        {
            range_ = range;
        }

        /// <summary>
        /// The fill colour, 0xBBGGRR.
        /// </summary>
        public int Color
        {
            set { range_.Format(s => s.Color = value); }
        }
    }

    public class Borders : ComObject
    {
        private Range range_;

        internal Borders(Range range)
        {
            range_ = range;
        }

        public Border this[XlBordersIndex Index]
        {
            get { return new Border(range_, Index); }
        }
    }

    /// <summary>
    /// The lines between the block's columns or rows; each is kept as the right or bottom edge of
    /// the cell before it.
    /// </summary>
    public class Border : ComObject
    {
        private Range range_;
        private XlBordersIndex index_;

        internal Border(Range range, XlBordersIndex index)
        {
            range_ = range;
            index_ = index;
        }

        /// <summary>
        /// Draws the lines, thin unless a weight is set.
        /// </summary>
        public XlLineStyle LineStyle
        {
            set { Set(old => old ?? XlBorderWeight.xlThin); }
        }

        public XlBorderWeight Weight
        {
            set { Set(old => value); }
        }

        private void Set(Func<XlBorderWeight?, XlBorderWeight> weight)
        {
            if (index_ == XlBordersIndex.xlInsideVertical)
                range_.Edge(range_.Row, range_.Column, range_.LastRow, range_.LastColumn - 1, Style.Right, weight);
            else
                range_.Edge(range_.Row, range_.Column, range_.LastRow - 1, range_.LastColumn, Style.Bottom, weight);
        }
    }
}
