// Stands in for Microsoft.Office.Interop.Excel: the application, its workbook list and its window.
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// The spreadsheet application. It holds the workbook Workbooks.Add made, whose active sheet
    /// the window shows.
    /// </summary>
    public class Application : ComObject
    {
        private Workbooks workbooks_;

        public Workbooks Workbooks
        {
            get { return workbooks_ ?? (workbooks_ = new Workbooks(this)); }
        }

        /// <summary>
        /// Kept for the session only: the .xls written by NPOI carries no reference style.
        /// </summary>
        public XlReferenceStyle ReferenceStyle { get; set; }

        /// <summary>
        /// The version whose behaviour this stand-in follows: a new workbook has one sheet.
        /// </summary>
        public string Version
        {
            get { return "16.0"; }
        }

        public Window ActiveWindow
        {
            get { return new Window(ActiveWorkbook); }
        }

        internal Workbook ActiveWorkbook { get; set; }

        public void Quit()
        {
            ActiveWorkbook = null;
        }
    }

    public class ApplicationClass : Application
    {
    }

    public class Workbooks : ComObject
    {
        private Application application_;

        internal Workbooks(Application application)
        {
            application_ = application;
        }

        /// <summary>
        /// Opens a new workbook with one empty sheet and makes it the active one.
        /// </summary>
        public Workbook Add(object Template)
        {
            Workbook book = new Workbook(application_);
            application_.ActiveWorkbook = book;
            return book;
        }
    }

    /// <summary>
    /// The window showing the active sheet of the active workbook.
    /// </summary>
    public class Window : ComObject
    {
        private Workbook book_;

        internal Window(Workbook book)
        {
            book_ = book;
        }

        public bool DisplayGridlines
        {
            set { book_.Active.Gridlines = value; }
        }

        /// <summary>
        /// Freezes the rows above and the columns left of the selection's first cell.
        /// </summary>
        public bool FreezePanes
        {
            set
            {
                Sheet sheet = book_.Active;
                sheet.FreezeRows = value ? sheet.SelectedRow - 1 : 0;
                sheet.FreezeColumns = value ? sheet.SelectedColumn - 1 : 0;
            }
        }
    }
}
