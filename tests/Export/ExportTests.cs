/*
 * Runs the HTML and Excel report writers, and checks the resource strings, against the case built
 * by ExportCase. xUnit makes a fresh instance for each test, so the constructor creates a new
 * temporary folder with a saved case in it, and Dispose closes the model and removes the folder.
 * The HTML tests serialise a source tree to XML, apply the small stylesheet below and search the
 * output text for fragments. The Excel tests hand a CaseCallback to ExcelReport and read the
 * workbook back with NPOI, pointing the SystemRoot variable at a fake folder to control whether
 * the interop assembly is found.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using ExportLibrary;
using GALRALIX;
using Model.Data;
using Model.Data.Storage.Firebird;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Reports;
using Xunit;

namespace Tests.Export
{
    /// <summary>
    /// The export jobs (001) and the resource strings (010) over a Firebird case.
    /// </summary>
    public class ExportTests : IDisposable
    {
        /// <summary>
        /// Prints the root title as h1 and each descendant node title as h2. Each row becomes a
        /// paragraph with id RowID that holds its cell titles in i tags, each bookmark a link to
        /// its LinkItemID, and each HLinks child an empty link whose class is the element name. The
        /// assertions match these exact fragments, so any change here means changing them too.
        /// </summary>
        const string Xsl = "<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'><xsl:output method='xml'/>"
            + "<xsl:template match='/Node'><html><h1><xsl:value-of select='Title'/></h1>"
            + "<xsl:for-each select='.//Node'><h2><xsl:value-of select='Title'/></h2></xsl:for-each>"
            + "<xsl:for-each select='.//Row'><p id='{RowID}'><xsl:for-each select='Values/Value'><i><xsl:value-of select='Title'/></i></xsl:for-each></p></xsl:for-each>"
            + "<xsl:for-each select='Bookmarks/Bookmark'><a href='{LinkItemID}'><xsl:value-of select='Title'/></a></xsl:for-each>"
            + "<xsl:for-each select='HLinks/*'><a class='{name()}' href='{.}'/></xsl:for-each></html></xsl:template></xsl:stylesheet>";

        /// <summary>
        /// A GUID in N form makes the folder name unique per instance, so tests never share files.
        /// </summary>
        readonly string dir_ = Path.Combine(Path.GetTempPath(), "export-tests-" + Guid.NewGuid().ToString("N"));
        StorageModel model_;

        public ExportTests()
        {
            Directory.CreateDirectory(dir_);
            model_ = ExportCase.Make(PathOf("case.fdb"));
        }

        public void Dispose()
        {
            // The model is closed first so the case file is no longer held open when the folder is
            // deleted recursively.
            model_.Close();
            Directory.Delete(dir_, true);
        }

        string PathOf(string name)
        {
            return Path.Combine(dir_, name);
        }

        string Report(IReport report, ReportTreeNode source, string html, string comment = "")
        {
            // The stylesheet and XML are written to fixed names in the folder, so each call
            // overwrites the previous ones.
            File.WriteAllText(PathOf("report.xsl"), Xsl);
            string xml = ExportCase.WriteXml(source, PathOf("report.xml"));
            // The comment, if any, goes before the first item of each Nodes list.
            File.WriteAllText(xml, File.ReadAllText(xml).Replace("<Nodes>", "<Nodes>" + comment));
            // Generate writes the first page under the given HTML name, and that page's text is
            // what this method returns.
            report.SetConfiguration(PathOf("report.xsl"), xml, PathOf(html), null);
            report.Generate();
            return File.ReadAllText(PathOf(html));
        }

        static string RowOf(ReportTreeNode source, string value)
        {
            // Assumes the root's first child is the phone and the phone's first child is the call
            // log, as ExportCase builds them. Single throws unless exactly one row has a cell with
            // the given value.
            ReportTableNode calls = (ReportTableNode)source.Nodes[0].Nodes[0];
            return calls.Rows.Single(row => row.Values.Any(cell => cell.Title == value)).RowID;
        }

        [Fact]
        public void XmlDataSourceOfACaseSerialisesAndReadsBack()
        {
            string xml = ExportCase.WriteXml(ExportCase.Source(model_), PathOf("source.xml"));
            ReportTreeNode root;
            using (StreamReader reader = new StreamReader(xml))
                root = (ReportTreeNode)new XmlSerializer(typeof(ReportTreeNode)).Deserialize(reader);

            Assert.Equal("Case 42", root.Title);
            // Single fails if the root has any child besides the phone.
            ReportTreeNode phone = root.Nodes.Single();
            // Property rows are made from the case's properties on each read, so they are read from the XML.
            XmlDocument doc = new XmlDocument();
            doc.Load(xml);
            // The XPath gathers every cell title under the phone's property rows, and exactly the
            // key followed by the value is expected.
            Assert.Equal(new[] { "Owner", "John" }, doc.SelectNodes("/Node/Nodes/Node/Property/Rows/Row/Values/Value/Title").Cast<XmlNode>().Select(node => node.InnerText));
            ReportTableNode calls = Assert.IsType<ReportTableNode>(phone.Nodes[0]);
            Assert.Equal(new[] { "Name", "Number" }, calls.Columns.Select(column => column.Title));
            Assert.Equal(new[] { "Alice +4912345", "Bob +4954321" }, calls.Rows.Select(row => string.Join(" ", row.Values.Select(cell => cell.Title))));
            ReportTreeNode photo = Assert.IsType<ReportBinaryNode>(phone.Nodes[1]);
            Assert.Equal("5289df737df57326fcdd22597afb1fac", photo.Hash.MD5);
            Assert.Equal("Jane Roe", root.CaseInfos.Single().Rows.Single().Values[1].Title);
            Assert.Equal("Back end", root.ProductInfo.ProductName);
            // A bookmark on a table cell links to the RowID of that cell's row, while a bookmark
            // on a binary links to the binary's ItemID.
            Assert.Equal(RowOf(root, "Bob"), root.Bookmarks.Single(bookmark => bookmark.Title == "Bob's number").LinkItemID);
            Assert.Equal(photo.ItemID.ToString(), root.Bookmarks.Single(bookmark => bookmark.Title == "Face").LinkItemID);
            // Only the last segment of the path given at creation is kept as the file name.
            Assert.Equal("warrant.txt", root.Attachments.Single().FileName);
            Assert.Equal("Warrant", root.Attachments.Single().AttachmentGridValue.Rows[0].Values[1].Title);
        }

        /// <summary>
        /// A source of more than a hundred items: the case with 150 more folders under the root.
        /// </summary>
        ReportTreeNode ManyItems()
        {
            // These folders are added after the case was saved. Source reads the open model, so
            // they appear after the phone, giving the root 151 children.
            for (int i = 1; i <= 150; i++)
                model_.Factory.CreateTreeNode(model_.Root, "Item " + i, Meaning.Folder);
            return ExportCase.Source(model_);
        }

        [Fact]
        public void PagedHtmlReportSplitsMoreThanAHundredItemsAndLinksThePages()
        {
            ReportTreeNode source = ManyItems();
            string row = RowOf(source, "Bob");

            // The first page holds 100 nodes counted at every depth: the phone, its call log and
            // photo, plus Items 1 to 97. That is why Item 98 starts the second page. The remaining
            // 53 items fit on that page, so no third page is made.
            string first = Report(global::Export.CreatorDS.Create(ReportType.HTML), source, "report.html");

            // With no Link set, later pages go into a folder named after the root title, next to
            // the first page.
            string second = File.ReadAllText(Path.Combine(dir_, "Case 42", "report(2).html"));
            Assert.False(File.Exists(Path.Combine(dir_, "Case 42", "report(3).html")));
            // No report(n).xml file is expected to remain in the folder after generation.
            Assert.Empty(Directory.GetFiles(dir_, "report(*).xml"));
            Assert.Contains("<h2>Item 97</h2>", first);
            Assert.DoesNotContain("<h2>Item 98</h2>", first);
            Assert.Contains("<p id=\"" + row + "\"><i>Bob</i>", first);
            Assert.Contains("<a class=\"firstPageHyp\" href=\"report.html\" />", first);
            // Links on the first page go down into the page folder, and links on the second page
            // climb back up with ../.
            Assert.Contains("<a class=\"forwHLink\" href=\"Case 42/report(2).html\" />", first);
            Assert.Contains("<h2>Item 150</h2>", second);
            Assert.Contains("<a class=\"backHLink\" href=\"../report.html\" />", second);
            // The bookmark sits on the second page but its row is on the first, so the link points
            // at the first page with the row id as the anchor.
            Assert.Contains("<a href=\"../report.html#" + row + "\">Bob's number</a>", second);
        }

        [Fact]
        public void PagedHtmlReportWithAnEmptyLinkKeepsThePagesTogether()
        {
            ReportTreeNode source = ManyItems();
            // An empty Link puts the second page next to the first, so the links below have no
            // folder part.
            source.Link = "";

            string first = Report(global::Export.CreatorDS.Create(ReportType.HTML), source, "report.html");

            string second = File.ReadAllText(PathOf("report(2).html"));
            Assert.Contains("<a class=\"forwHLink\" href=\"report(2).html\" />", first);
            Assert.Contains("<a class=\"backHLink\" href=\"report.html\" />", second);
            Assert.Contains("<a href=\"report.html#" + RowOf(source, "Bob") + "\">Bob's number</a>", second);
        }

        [Fact]
        public void PagedHtmlReportCountsAndFindsTheItemsAfterAComment()
        {
            // The comment is placed before the first child of every Nodes list. The page still
            // breaks after Item 97, so the comment neither counts as an item nor shifts the items.
            string first = Report(global::Export.CreatorDS.Create(ReportType.HTML), ManyItems(), "report.html", "<!-- items -->");

            string second = File.ReadAllText(Path.Combine(dir_, "Case 42", "report(2).html"));
            Assert.Contains("<h2>Item 97</h2>", first);
            Assert.DoesNotContain("<h2>Item 98</h2>", first);
            Assert.Contains("<h2>Item 150</h2>", second);
        }

        [Fact]
        public void HtmlReportOfATableWithAHundredThousandRows()
        {
            ReportTreeNode source = ExportCase.Source(model_);
            // Without ManyItems the root holds only the phone and this table. Finding the last of
            // the 100000 rows in the first page shows the output reaches the end of the table.
            source.Nodes.Add(CaseCallback.Table("Log", new[] { "Text" }, Enumerable.Range(0, 100000).Select(i => new[] { "Line " + i }).ToArray()));

            string html = Report(global::Export.CreatorDS.Create(ReportType.HTML), source, "report.html");

            Assert.Contains("<i>Line 99999</i>", html);
        }

        [Fact]
        public void ResourceStringsComeInTheLanguageAskedForOrInEnglish()
        {
            try
            {
                ResourceManager.Initialize(Language.DE, ServiceEnum.Old_DS);
                Assert.Equal("Bookmarks", ResourceManager.Instance.GetString("Report.Bookmarks.Title"));
                // For an unknown key, GetString returns an empty string, but GetPluginString
                // returns the key itself.
                Assert.Equal("", ResourceManager.Instance.GetString("No.Such.Key"));
                Assert.Equal("No.Such.Key", ResourceManager.Instance.GetPluginString("No.Such.Key"));
            }
            finally
            {
                // ResourceManager is reached through its static Instance, so the English setting
                // used by ExportCase.Make is restored even if an assertion fails.
                ResourceManager.Initialize(Language.EN, ServiceEnum.DeviceSeizure);
            }
            Assert.Equal("Bookmarks", ResourceManager.Instance.GetString("Report.Bookmarks.Title"));
        }

        /// <summary>
        /// The callback a caller hands ExcelReport: the case info, one device (the phone) with its properties and tables,
        /// a storage catalogue of the case's files, and the bookmarks.
        /// </summary>
        class CaseCallback : IExportCallback
        {
            /// <summary>
            /// ExcelReport pulls the report content through these methods. GetFeature sets
            /// devicesDone_; from then on, GetProperty and GetStorageCatalog return NoMoreItems
            /// with a null result, so the case's one device is reported once.
            /// </summary>
            readonly StorageModel model_;
            readonly ReportTableNode[] moreTables_;
            bool devicesDone_;

            public CaseCallback(StorageModel model, params ReportTableNode[] moreTables)
            {
                model_ = model;
                moreTables_ = moreTables;
            }

            TreeItem Phone
            {
                // Single throws unless the root has exactly one child, so this callback cannot
                // serve a case that ManyItems has extended.
                get { return (TreeItem)model_.Root.Single(); }
            }

            public static ReportTableNode Table(string title, string[] columns, params string[][] rows)
            {
                // Makes one column per title and one row per string array, with one cell per
                // string.
                ReportTableNode table = new ReportTableNode { Title = title };
                table.Columns.AddRange(columns.Select(column => new ReportColumn(column)));
                foreach (string[] values in rows)
                {
                    ReportRow row = new ReportRow();
                    row.Values.AddRange(values.Select(value => new ReportCell(value)));
                    table.AddRow(row);
                }
                return table;
            }

            public ExportResultStatus GetCaseInfo(out CaseInfo node)
            {
                node = model_.Components.CaseInfo.GetCaseInfo();
                return ExportResultStatus.OK;
            }

            public ExportResultStatus GetProductInfo(out ProductInfo node)
            {
                node = new ProductInfo { ProductName = "Back end", ProductVersion = "1.0" };
                return ExportResultStatus.OK;
            }

            public ExportResultStatus GetProperty(out ReportProperties property)
            {
                property = devicesDone_ ? null : new ReportProperties(Phone.Properties);
                return devicesDone_ ? ExportResultStatus.NoMoreItems : ExportResultStatus.OK;
            }

            public ExportResultStatus GetDeviceTitle(out string deviceTitle)
            {
                deviceTitle = Phone.ToString();
                return ExportResultStatus.OK;
            }

            public ExportResultStatus GetFeature(out ReportTreeNode node)
            {
                node = new ReportTreeNode(Phone.ToString(), IconType.Undefined, Meaning.Folder, Phone);
                node.Nodes.AddRange(Phone.OfType<Table>().Select(table => ExportCase.Node(table)));
                // Extra tables passed to the constructor come after the phone's own tables, and
                // each one adds a further sheet.
                node.Nodes.AddRange(moreTables_);
                devicesDone_ = true;
                return ExportResultStatus.OK;
            }

            public ExportResultStatus GetStorageCatalog(out ReportTreeNode node)
            {
                // The photo is looked up before devicesDone_ is checked, so a phone without
                // exactly one binary throws even on the NoMoreItems path.
                Binary photo = Phone.OfType<Binary>().Single();
                node = devicesDone_ ? null : Table("Files", new[] { "Name", "MD5" }, new[] { photo.ToString(), photo.Hashes.MD5 });
                return devicesDone_ ? ExportResultStatus.NoMoreItems : ExportResultStatus.OK;
            }

            public ExportResultStatus GetBookmarks(out ReportTreeNode node)
            {
                node = new ReportTreeNode();
                node.Nodes.Add(Table("Bookmarks", new[] { "Title", "Item" },
                    model_.Components.Bookmarks.Select(bookmark => new[] { bookmark.Title, bookmark.Node.ToString() }).ToArray()));
                return ExportResultStatus.OK;
            }
        }

        /// <summary>
        /// The interop assembly is looked for under %SystemRoot%\assembly\, as Excel's installer puts it in the GAC.
        /// </summary>
        static void InstallExcel(string systemRoot, bool withInterop)
        {
            // Creates the folder layout under the given root and, when asked, copies in the
            // interop assembly this project references. It then sets SystemRoot for the whole
            // process.
            string gac = Path.Combine(systemRoot, "assembly", "GAC_MSIL", "Microsoft.Office.Interop.Excel");
            Directory.CreateDirectory(gac);
            if (withInterop)
                File.Copy(typeof(Microsoft.Office.Interop.Excel.Application).Assembly.Location, Path.Combine(gac, "Microsoft.Office.Interop.Excel.dll"));
            Environment.SetEnvironmentVariable("SystemRoot", systemRoot);
        }

        static string Text(ISheet sheet, int row, int column)
        {
            // Row and column are 1-based and are converted to NPOI's 0-based indices, so
            // Text(info, 4, 3) reads cell C4.
            return sheet.GetRow(row - 1).GetCell(column - 1).StringCellValue;
        }

        [Fact]
        public void ExcelExportOfTheCaseReadsBackWithNpoi()
        {
            InstallExcel(PathOf("windows"), true);
            ExcelReport report = new ExcelReport();
            // The thread runs in German during the export so the check below can tell whether the
            // report leaves the caller's culture in place. The finally block puts the caller's
            // culture back either way.
            CultureInfo caller = Thread.CurrentThread.CurrentCulture;
            CultureInfo german = new CultureInfo("de-DE");
            Thread.CurrentThread.CurrentCulture = german;
            try
            {
                report.Initialize(PathOf("case.xls"));
                report.Generate(new CaseCallback(model_));
                // The Excel calls run in en-US, but the thread keeps the culture it had before.
                Assert.Same(german, Thread.CurrentThread.CurrentCulture);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = caller;
            }

            HSSFWorkbook book;
            using (FileStream stream = File.OpenRead(PathOf("case.xls")))
                book = new HSSFWorkbook(stream);
            // Feature sheets go in after the first sheet, before the storage sheets.
            Assert.Equal(new[] { "Case Information", "Call log", "Bookmarks", "Case Storage" },
                Enumerable.Range(0, book.NumberOfSheets).Select(i => book.GetSheetName(i)));
            // On the case information sheet, labels are in column C and values in column D: the
            // case number on row 4, the examiner on row 8 and the device property on row 22.
            ISheet info = book.GetSheetAt(0);
            Assert.Equal("Case Number:", Text(info, 4, 3));
            Assert.Equal("42", Text(info, 4, 4));
            Assert.Equal("Examiner:", Text(info, 8, 3));
            Assert.Equal("Jane Roe", Text(info, 8, 4));
            Assert.Equal("Owner John", Text(info, 22, 3) + " " + Text(info, 22, 4));
            // Sheet 3 is Case Storage, and its row 5 holds the single row of the Files table.
            Assert.Equal("photo.png 5289df737df57326fcdd22597afb1fac", Text(book.GetSheetAt(3), 5, 3) + " " + Text(book.GetSheetAt(3), 5, 4));
            ISheet calls = book.GetSheetAt(1);
            // A feature sheet puts the device title on row 2, headers on row 4 and data from row 5
            // on, so the second call is on row 6.
            Assert.Equal("Phone", Text(calls, 2, 3));
            Assert.Equal("Name Number", Text(calls, 4, 3) + " " + Text(calls, 4, 4));
            Assert.Equal("Bob +4954321", Text(calls, 6, 3) + " " + Text(calls, 6, 4));
            Assert.Equal("Bookmarks", Text(book.GetSheetAt(2), 2, 3));
            // Bookmarks are listed in the order they were added, so the photo bookmark, added
            // second, lands on row 6.
            Assert.Equal("Face photo.png", Text(book.GetSheetAt(2), 6, 3) + " " + Text(book.GetSheetAt(2), 6, 4));
        }

        [Fact]
        public void ExcelSheetNamesStayUniqueForInvalidAndRepeatedTitles()
        {
            InstallExcel(PathOf("windows"), true);
            ExcelReport report = new ExcelReport();
            report.Initialize(PathOf("case.xls"));
            report.Generate(new CaseCallback(model_, CaseCallback.Table("SMS/MMS", new[] { "Text" }),
                CaseCallback.Table("Calls?", new[] { "Text" }), CaseCallback.Table("Case Information", new[] { "Text" })));

            HSSFWorkbook book;
            using (FileStream stream = File.OpenRead(PathOf("case.xls")))
                book = new HSSFWorkbook(stream);
            // SMS/MMS and Calls? contain characters that sheet names cannot hold, so both become
            // Unknown Feature, and the second gets the suffix 1. A title that matches an existing
            // sheet also gets 1 appended.
            Assert.Equal(new[] { "Case Information", "Call log", "Unknown Feature", "Unknown Feature1", "Case Information1" },
                Enumerable.Range(0, 5).Select(i => book.GetSheetName(i)));
        }

        [Fact]
        public void ExcelInitializeReportsTheMissingInteropAssembly()
        {
            InstallExcel(PathOf("windows"), false);
            // Assert.Throws requires the exact type, so Initialize must throw the base Exception
            // itself, with the resource text as its message.
            Exception error = Assert.Throws<Exception>(() => new ExcelReport().Initialize(PathOf("case.xls")));
            Assert.Equal(ResourceManager.Instance.GetString("Excel.Interop.NotInstalled"), error.Message);
            // GetString returns an empty string for an unknown key, so this check stops the test
            // from passing when the message and the resource text are both empty.
            Assert.NotEqual("", error.Message);
        }
    }
}
