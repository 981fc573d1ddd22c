/*
 * Builds the sample case that the export tests use and turns it into report input. Make sets
 * ResourceManager to English for DeviceSeizure, creates a Firebird case through ModelPool at the
 * given path, fills it through the model's factory, saves it and returns the model still open; the
 * caller must close it. Source converts that model into the ReportTreeNode tree that the report
 * writers read, using Node to walk the case tree recursively. WriteXml serialises such a tree to a
 * file for the stylesheet-based HTML report.
 */
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using ExportLibrary;
using GALRALIX;
using Model.Data;
using Model.Data.Storage;
using Model.Data.Storage.Firebird;

namespace Tests.Export
{
    /// <summary>
    /// A small Firebird case (case info, a phone with a property, a call log table, a photo with hashes, two bookmarks,
    /// an attachment) and the report data source a caller builds from it.
    /// </summary>
    static class ExportCase
    {
        public static StorageModel Make(string path)
        {
            ResourceManager.Initialize(Language.EN, ServiceEnum.DeviceSeizure);
            StorageModel model = (StorageModel)ModelPool.CreateModel(ModelPool.ModelTypes.Firebird, ServiceEnum.DeviceSeizure);
            // New and Save are asserted so that a failed setup stops the calling test at once,
            // rather than showing up later as a missing item.
            Xunit.Assert.True(model.New(path));
            Model.Data.Storage.Factory.IComponentFactory factory = model.Factory;
            TreeItem phone = factory.CreateTreeNode(model.Root, "Phone", Meaning.SeizedObject);
            phone.Properties.Insert("Owner", "John");
            Table calls = factory.CreateTable(phone, "Call log");
            Column name = factory.CreateColumn(calls, factory.CreatePropertyCell("Name"), ColumnType.Column);
            Column number = factory.CreateColumn(calls, factory.CreatePropertyCell("Number"), ColumnType.Column);
            // Ends up holding the Number cell of the last row written; the first bookmark targets
            // this cell.
            Cell last = null;
            foreach (string[] call in new[] { new[] { "Alice", "+4912345" }, new[] { "Bob", "+4954321" } })
            {
                Row row = factory.CreateRow(calls);
                factory.CreateCell(row, name, DataType.Text, call[0]);
                last = factory.CreateCell(row, number, DataType.Text, call[1]);
            }
            Binary photo = factory.CreateBinary(phone, "photo.png");
            // The using block disposes the write stream before the hashes are set on the binary.
            using (Stream stream = factory.CreateBinaryStream(photo, Binary.AccessMode.Write, Binary.NoCache))
                stream.Write(new byte[] { 1, 2, 3 }, 0, 3);
            // The hash strings are assigned exactly as given; nothing here computes them from the
            // written bytes.
            photo.Hashes = new Hashes { MD5 = "5289df737df57326fcdd22597afb1fac", SHA1 = "7037807198c22a7d2b0807371d763779a84fdfcf" };
            // One bookmark targets a cell inside the call log table, and the other targets the
            // photo with no cell. Each one gets its property record before it joins the model's
            // bookmarks.
            foreach (Bookmark bookmark in new[] { factory.CreateBookmark(calls, last, "Bob's number"), factory.CreateBookmark(photo, null, "Face") })
            {
                bookmark.Properties = factory.CreateBookmarkProperty(bookmark);
                model.Components.Bookmarks.Add(bookmark);
            }
            model.Components.Attachments.Add(factory.CreateAttachment("/cases/warrant.txt", "Warrant", new MemoryStream(new byte[] { 4 })));
            // Case info is read, changed and written back with Update; the Save that follows
            // stores it along with everything else.
            CaseInfo caseInfo = model.Components.CaseInfo.GetCaseInfo();
            caseInfo.CASE_NUMBER = "42";
            caseInfo.COMPANY = "Police";
            caseInfo.EXAMINER = "Jane Roe";
            model.Components.CaseInfo.Update(caseInfo);
            Xunit.Assert.True(model.Save());
            return model;
        }

        /// <summary>
        /// Walks the tree as a caller does: tables, binaries, and folders with their properties and children.
        /// </summary>
        public static ReportTreeNode Node(TreeItem item)
        {
            // Tables and binaries become leaf nodes, and their properties and children are not
            // copied. A binary keeps its own icon, while tables and folders use Undefined.
            if (item is Table)
                return new ReportTableNode(item.ToString(), IconType.Undefined, item);
            if (item is Binary)
                return new ReportBinaryNode(item.ToString(), item.Icon, item);
            ReportTreeNode node = new ReportTreeNode(item.ToString(), IconType.Undefined, Meaning.Folder, item);
            node.Property = new ReportProperties(item.Properties);
            foreach (TreeItem child in item)
                node.Nodes.Add(Node(child));
            return node;
        }

        public static ReportTreeNode Source(StorageModel model)
        {
            CaseInfo info = model.Components.CaseInfo.GetCaseInfo();
            // The root puts the case number in its title, so case number 42 gives Case 42; the
            // root has no backing item.
            ReportTreeNode root = new ReportTreeNode("Case " + info.CASE_NUMBER, IconType.Undefined, Meaning.Folder, null);
            root.Nodes.AddRange(model.Root.Cast<TreeItem>().Select(Node));
            ReportTableNode caseInfo = new ReportTableNode { Title = "Case Information" };
            // The single case-info row holds a label cell and then the examiner value, which
            // readers take from index 1.
            ReportRow examiner = new ReportRow();
            examiner.Values.Add(new ReportCell("Examiner"));
            examiner.Values.Add(new ReportCell(info.EXAMINER));
            caseInfo.AddRow(examiner);
            root.CaseInfos.Add(caseInfo);
            root.ProductInfo = new ReportProductInfo(new ProductInfo { ProductName = "Back end", ProductVersion = "1.0" });
            root.Bookmarks = model.Components.Bookmarks.Select(bookmark => new ReportBookmark(bookmark)).ToList();
            root.Attachments = model.Components.Attachments.Select(attachment => new ReportAttachment(attachment)).ToList();
            root.ReportSettings = new Settings();
            return root;
        }

        public static string WriteXml(ReportTreeNode root, string path)
        {
            // The writer is disposed before the path is returned, so the file is complete when the
            // caller opens it.
            using (StreamWriter writer = new StreamWriter(path))
                new XmlSerializer(typeof(ReportTreeNode)).Serialize(writer, root);
            return path;
        }
    }
}
