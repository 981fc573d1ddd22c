// Stands in for Microsoft.Office.Interop.Excel: the workbook and its sheet list; SaveAs writes it with NPOI.
using System;
using System.Collections.Generic;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace Microsoft.Office.Interop.Excel
{
    public class Workbook : ComObject
    {
        private int sheetsMade_;

        internal Workbook(Application application)
        {
            Application = application;
            List = new List<Sheet>();
            // Only one sheet is made here, while Excel makes a new workbook with
            // Application.SheetsInNewWorkbook sheets.
            Active = NewSheet();
            List.Add(Active);
        }

        internal Application Application { get; private set; }

        /// <summary>
        /// The sheets in tab order.
        /// </summary>
        internal List<Sheet> List { get; private set; }

        internal Sheet Active { get; set; }

        public object ActiveSheet
        {
            get { return new Worksheet(Active); }
        }

        public Sheets Sheets
        {
            get { return new Sheets(this); }
        }

        internal Sheet NewSheet()
        {
            return new Sheet(this, "Sheet" + ++sheetsMade_);
        }

        /// <summary>
        /// Writes the workbook as an Excel 97-2003 binary file (the one format, xlWorkbookNormal,
        /// this stand-in offers): cell texts, fonts, fills, borders, wrapping, number formats,
        /// column widths, frozen panes, gridlines, selection and the active sheet.
        /// </summary>
        public void SaveAs(object Filename, object FileFormat, object Password, object WriteResPassword, object ReadOnlyRecommended,
            object CreateBackup, XlSaveAsAccessMode AccessMode, object ConflictResolution, object AddToMru, object TextCodepage,
            object TextVisualLayout, object Local)
        {
            // FileFormat, Password and the other arguments except Filename are ignored here,
            // whereas Excel applies them.
            HSSFWorkbook book = new HSSFWorkbook();
            Dictionary<string, ICellStyle> styles = new Dictionary<string, ICellStyle>();
            foreach (Sheet sheet in List)
            {
                ISheet target = book.CreateSheet(sheet.Name);
                int[] area = sheet.Bounds();
                for (int row = area[0]; row <= area[2]; ++row)
                {
                    for (int column = area[1]; column <= area[3]; ++column)
                    {
                        string text;
                        bool hasText = sheet.Values.TryGetValue(Sheet.Key(row, column), out text);
                        Style style = sheet.StyleAt(row, column);
                        if (!hasText && style.Key == Style.DefaultKey)
                            continue;
                        IRow targetRow = target.GetRow(row - 1) ?? target.CreateRow(row - 1);
                        ICell cell = targetRow.CreateCell(column - 1);
                        if (hasText)
                            cell.SetCellValue(text);
                        cell.CellStyle = CellStyle(book, styles, style);
                    }
                }
                foreach (KeyValuePair<int, double> width in sheet.Widths)
                    target.SetColumnWidth(width.Key - 1, (int)(Math.Min(width.Value, 255) * 256));
                if (sheet.FreezeRows > 0 || sheet.FreezeColumns > 0)
                    target.CreateFreezePane(sheet.FreezeColumns, sheet.FreezeRows);
                target.DisplayGridlines = sheet.Gridlines;
                target.SetActiveCell(sheet.SelectedRow - 1, sheet.SelectedColumn - 1);
            }
            int active = List.IndexOf(Active);
            book.SetActiveSheet(active);
            book.SetSelectedTab(active);
            using (FileStream file = File.Create(Convert.ToString(Filename)))
            {
                book.Write(file);
            }
        }

        /// <summary>
        /// The workbook was saved by SaveAs; closing drops it from the application.
        /// </summary>
        public void Close(object SaveChanges, object Filename, object RouteWorkbook)
        {
            // SaveChanges and Filename are ignored here, whereas Excel saves the workbook on
            // closing when SaveChanges is true.
            List.Clear();
            Application.ActiveWorkbook = null;
        }

        private static ICellStyle CellStyle(HSSFWorkbook book, Dictionary<string, ICellStyle> styles, Style style)
        {
            ICellStyle result;
            if (styles.TryGetValue(style.Key, out result))
                return result;
            result = book.CreateCellStyle();
            if (style.Bold || style.Size > 0)
            {
                IFont font = book.CreateFont();
                font.IsBold = style.Bold;
                if (style.Size > 0)
                    font.FontHeightInPoints = style.Size;
                result.SetFont(font);
            }
            if (style.Color.HasValue)
            {
                // Excel colours are 0xBBGGRR; .xls cells take the nearest palette colour.
                int color = style.Color.Value;
                result.FillForegroundColor = book.GetCustomPalette().FindSimilarColor(
                    (byte)color, (byte)(color >> 8), (byte)(color >> 16)).Indexed;
                result.FillPattern = FillPattern.SolidForeground;
            }
            result.BorderLeft = Border(style.Edges[Style.Left]);
            result.BorderTop = Border(style.Edges[Style.Top]);
            result.BorderRight = Border(style.Edges[Style.Right]);
            result.BorderBottom = Border(style.Edges[Style.Bottom]);
            result.WrapText = style.Wrap;
            if (style.Format != null)
                result.DataFormat = book.CreateDataFormat().GetFormat(style.Format);
            styles.Add(style.Key, result);
            return result;
        }

        private static BorderStyle Border(XlBorderWeight? weight)
        {
            if (!weight.HasValue)
                return BorderStyle.None;
            return weight.Value == XlBorderWeight.xlHairline ? BorderStyle.Hair : BorderStyle.Thin;
        }
    }

    public class Sheets : ComObject
    {
        private Workbook book_;

        internal Sheets(Workbook book)
        {
            book_ = book;
        }

        /// <summary>
        /// Inserts Count new worksheets after After, else before Before, else before the active
        /// sheet; the last one inserted becomes the active sheet and is returned.
        /// </summary>
        public object Add(object Before, object After, object Count, object Type)
        {
            List<Sheet> list = book_.List;
            Worksheet after = After as Worksheet;
            Worksheet before = Before as Worksheet;
            int index = after != null ? list.IndexOf(after.Data) + 1 : list.IndexOf(before != null ? before.Data : book_.Active);
            // Type is ignored, so only worksheets are made. Count counts only as a boxed int;
            // anything else gives one sheet.
            int count = Count is int ? (int)Count : 1;
            for (int i = 0; i < count; ++i)
            {
                book_.Active = book_.NewSheet();
                list.Insert(index + i, book_.Active);
            }
            return new Worksheet(book_.Active);
        }

        /// <summary>
        /// A sheet by its name (in any case) or by its 1-based position.
        /// </summary>
        public object this[object Index]
        {
            get
            {
                string name = Index as string;
                Sheet sheet = name != null
                    ? book_.List.Find(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase))
                    : book_.List[Convert.ToInt32(Index) - 1];
                // A missing name throws ArgumentException here, where Excel raises a COMException.
                if (sheet == null)
                    throw new ArgumentException("No sheet named " + name);
                return new Worksheet(sheet);
            }
        }
    }
}
