// Stands in for Microsoft.Office.Interop.Excel: the worksheet, and the in-memory sheet behind it.
using System;
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Excel
{
    public class Worksheet : ComObject
    {
        internal Worksheet(Sheet data)
        {
            Data = data;
        }

        internal Sheet Data { get; private set; }

        public string Name
        {
            get { return Data.Name; }
            set { Data.Name = value; }
        }

        public Range Cells
        {
            get { return new Range(Data, 1, 1, Sheet.MaxRows, Sheet.MaxColumns); }
        }

        /// <summary>
        /// The smallest block holding every written or formatted cell (whole-sheet formats aside).
        /// </summary>
        public Range UsedRange
        {
            get
            {
                int[] area = Data.Bounds();
                return new Range(Data, area[0], area[1], area[2], area[3]);
            }
        }

        public Application Application
        {
            get { return Data.Book.Application; }
        }

        public void Activate()
        {
            Data.Book.Active = Data;
        }

        /// <summary>
        /// The block spanning the two given cell ranges.
        /// </summary>
        public Range get_Range(object Cell1, object Cell2)
        {
            Range first = (Range)Cell1;
            Range second = Cell2 as Range ?? first;
            return new Range(Data, Math.Min(first.Row, second.Row), Math.Min(first.Column, second.Column),
                Math.Max(first.LastRow, second.LastRow), Math.Max(first.LastColumn, second.LastColumn));
        }
    }

    /// <summary>
    /// One sheet: cell texts by position, the formats applied to blocks of it in order, column widths,
    /// selection, frozen panes and gridlines. Rows and columns count from 1.
    /// </summary>
    internal class Sheet
    {
        public const int MaxRows = 65536;
        public const int MaxColumns = 256;
        public const double DefaultWidth = 8.43;

        public Sheet(Workbook book, string name)
        {
            Book = book;
            Name = name;
            Values = new Dictionary<int, string>();
            Rules = new List<Rule>();
            Widths = new Dictionary<int, double>();
            Gridlines = true;
            SelectedRow = 1;
            SelectedColumn = 1;
        }

        public Workbook Book { get; private set; }
        public string Name { get; set; }
        public Dictionary<int, string> Values { get; private set; }
        public List<Rule> Rules { get; private set; }
        public Dictionary<int, double> Widths { get; private set; }
        public bool Gridlines { get; set; }
        public int SelectedRow { get; set; }
        public int SelectedColumn { get; set; }
        public int FreezeRows { get; set; }
        public int FreezeColumns { get; set; }

        public static int Key(int row, int column)
        {
            return (row - 1) * MaxColumns + column - 1;
        }

        public double Width(int column)
        {
            double width;
            return Widths.TryGetValue(column, out width) ? width : DefaultWidth;
        }

        /// <summary>
        /// The format of one cell: every block format that covers it, in the order given.
        /// </summary>
        public Style StyleAt(int row, int column)
        {
            Style style = new Style();
            foreach (Rule rule in Rules)
            {
                if (row >= rule.Row && row <= rule.LastRow && column >= rule.Column && column <= rule.LastColumn)
                    rule.Apply(style);
            }
            return style;
        }

        /// <summary>
        /// First row, first column, last row and last column of the cells written or formatted;
        /// formats given to whole rows or columns do not count. A1 on an empty sheet.
        /// </summary>
        public int[] Bounds()
        {
            int[] area = { int.MaxValue, int.MaxValue, 0, 0 };
            foreach (int key in Values.Keys)
                Extend(area, key / MaxColumns + 1, key % MaxColumns + 1, key / MaxColumns + 1, key % MaxColumns + 1);
            foreach (Rule rule in Rules)
            {
                if (rule.LastRow < MaxRows && rule.LastColumn < MaxColumns && rule.Row <= rule.LastRow && rule.Column <= rule.LastColumn)
                    Extend(area, rule.Row, rule.Column, rule.LastRow, rule.LastColumn);
            }
            return area[2] == 0 ? new[] { 1, 1, 1, 1 } : area;
        }

        private static void Extend(int[] area, int row, int column, int lastRow, int lastColumn)
        {
            area[0] = Math.Min(area[0], row);
            area[1] = Math.Min(area[1], column);
            area[2] = Math.Max(area[2], lastRow);
            area[3] = Math.Max(area[3], lastColumn);
        }
    }

    /// <summary>
    /// A format given to a block of cells.
    /// </summary>
    internal class Rule
    {
        public int Row, Column, LastRow, LastColumn;
        public Action<Style> Apply;
    }

    /// <summary>
    /// The format of a cell.
    /// </summary>
    internal class Style
    {
        public const int Left = 0, Top = 1, Right = 2, Bottom = 3;
        public static readonly string DefaultKey = new Style().Key;

        public bool Bold;
        public double Size;
        public int? Color;
        public bool Wrap;
        public string Format;
        public XlBorderWeight?[] Edges = new XlBorderWeight?[4];

        public string Key
        {
            get { return string.Join("|", Bold, Size, Color, Wrap, Format, Edges[0], Edges[1], Edges[2], Edges[3]); }
        }
    }
}
