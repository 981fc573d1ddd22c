/*
 * Renders the report data source of a sample Firebird case through two inline stylesheets, one
 * producing HTML and one producing XSL-FO for PDF, and checks titles and cell values in the
 * output. CaseXml builds the case with ExportCase, keeps the model in model_ so that Dispose can
 * close it, and returns the XML path. Each test writes its stylesheet into the per-instance
 * temporary directory and passes the paths to SetConfiguration before Generate.
 */
using System;
using System.IO;
using System.Linq;
using Model.Data.Storage.Firebird;
using Reports;
using Tests.Export;
using UglyToad.PdfPig;
using Xunit;

namespace BackEnd.Tests.Reports
{
    public class ReportsTests : IDisposable
    {
        /// <summary>
        /// Shared stylesheet opening that declares the xsl and fo namespaces; both templates below
        /// append their bodies and the closing tag.
        /// </summary>
        private const string Xsl = "<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform' xmlns:fo='http://www.w3.org/1999/XSL/Format'>";

        /// <summary>
        /// The root Node's title becomes h1. Each descendant Node gets an h2 title and a table with
        /// one tr per Row and one td per Value Title.
        /// </summary>
        private const string HtmlXsl = Xsl + "<xsl:output method='html'/><xsl:template match='/Node'><html><body>"
            + "<h1><xsl:value-of select='Title'/></h1><xsl:for-each select='.//Node'><h2><xsl:value-of select='Title'/></h2>"
            + "<table><xsl:for-each select='Rows/Row'><tr><xsl:for-each select='Values/Value'><td><xsl:value-of select='Title'/></td>"
            + "</xsl:for-each></tr></xsl:for-each></table></xsl:for-each></body></html></xsl:template></xsl:stylesheet>";

        /// <summary>
        /// One A4 page sequence containing a block for each title and each value in document order,
        /// so the PDF words come out in that same order.
        /// </summary>
        private const string FoXsl = Xsl + "<xsl:template match='/Node'><fo:root><fo:layout-master-set>"
            + "<fo:simple-page-master master-name='A4' page-width='210mm' page-height='297mm' margin='20mm'><fo:region-body/></fo:simple-page-master>"
            + "</fo:layout-master-set><fo:page-sequence master-reference='A4'><fo:flow flow-name='xsl-region-body'>"
            + "<fo:block><xsl:value-of select='Title'/></fo:block><xsl:for-each select='.//Node'><fo:block><xsl:value-of select='Title'/></fo:block>"
            + "<xsl:for-each select='Rows/Row/Values/Value'><fo:block><xsl:value-of select='Title'/></fo:block></xsl:for-each></xsl:for-each>"
            + "</fo:flow></fo:page-sequence></fo:root></xsl:template></xsl:stylesheet>";

        private readonly string dir_ = Path.Combine(Path.GetTempPath(), "reports-" + Guid.NewGuid().ToString("N"));

        public ReportsTests()
        {
            Directory.CreateDirectory(dir_);
        }

        public void Dispose()
        {
            // model_ stays null if a test failed before CaseXml ran.
            if (model_ != null)
                model_.Close();
            Directory.Delete(dir_, true);
        }

        private StorageModel model_;

        /// <summary>
        /// The report data source of a Firebird case: Case 42, its phone, the call log (Alice, Bob) and a photo.
        /// </summary>
        private string CaseXml()
        {
            model_ = ExportCase.Make(Path.Combine(dir_, "case.fdb"));
            return ExportCase.WriteXml(ExportCase.Source(model_), Path.Combine(dir_, "report.xml"));
        }

        private string Write(string name, string text)
        {
            string path = Path.Combine(dir_, name);
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void HtmlReportHoldsTitlesAndCellValues()
        {
            string html = Path.Combine(dir_, "report.html");
            IReport report = Creator.Create(ReportType.HTML);
            // HTML needs no processor configuration, so the last argument is null; the PDF test
            // passes an FOP config file instead.
            report.SetConfiguration(Write("report.xsl", HtmlXsl), CaseXml(), html, null);
            report.Generate();

            string text = File.ReadAllText(html);
            Assert.Contains("<h1>Case 42</h1>", text);
            Assert.Contains("<h2>Call log</h2>", text);
            Assert.Contains("<td>Alice</td>", text);
            Assert.Contains("<td>+4912345</td>", text);
        }

        [Fact]
        public void PdfReportHoldsTitlesAndCellValues()
        {
            string pdf = Path.Combine(dir_, "report.pdf");
            IReport report = Creator.Create(ReportType.PDF);
            report.SetConfiguration(Write("report.xsl", FoXsl), CaseXml(), pdf, Write("fop.xconf", "<fop version='1.0'/>"));
            report.Generate();

            using (PdfDocument document = PdfDocument.Open(pdf))
            {
                // Words from all pages are joined by single spaces, so the expected string fixes
                // both the content and the order of the blocks.
                string text = string.Join(" ", document.GetPages().SelectMany(p => p.GetWords()).Select(w => w.Text));
                Assert.Equal("Case 42 Phone Call log Alice +4912345 Bob +4954321 photo.png", text);
            }
            // Generate must leave no intermediate .fo file next to the PDF.
            Assert.False(File.Exists(pdf + ".fo"));
        }
    }
}
