/*
 * Creates a case with the old-format writing side (Common.Model, Common.Data and Common.View),
 * then opens it with a separate storage model of the Old type. The tests check what that reading
 * side exposes: the tree, item kinds and check states, table headers and typed cells, binary
 * bytes, bookmarks and attachments, the search and count algorithms, and closing and refusal.
 * MakeCase writes the file, closes it and returns its path. Every test must pass that path to
 * model_.Open before touching Device or Files, because both read from model_.Root. xUnit builds a
 * new instance for each test, so model_ starts fresh each time.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using BackEnd.Tests.Old;
using GALRALIX.DatabaseModel;
using GALRALIX.DatabaseModel.Database;
using Model.Data;
using Model.Data.Storage;
using Model.Utils;
using Xunit;
using Attachment = GALRALIX.DatabaseModel.Database.Attachment;
using Bookmark = GALRALIX.DatabaseModel.Database.Bookmark;
using DataType = GALRALIX.DatabaseModel.DataType;
using Row = GALRALIX.DatabaseModel.Database.Row;
using OldData = Model.Data.Old;

namespace BackEnd.Tests.OldModel
{
    /// <summary>
    /// An old-format case, made by the old-format code, browsed through the core model.
    /// </summary>
    [Collection("Old case")]
    public class OldModelTests : OldCase
    {
        /// <summary>
        /// Seventeen bytes serve as both the Dump node's content and the Data cell's value; the
        /// binary test compares the streamed bytes against them.
        /// </summary>
        static readonly byte[] Content = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17 };
        /// <summary>
        /// Timestamp for the Made cell; the read side is compared by string form, since it returns
        /// a DateTime rather than this type.
        /// </summary>
        static readonly DateTimeDS When = new DateTimeDS(2009, 1, 5, 9, 30, 2, 0, 3);

        /// <summary>
        /// The reading model is created from ModelPool for the Old type and is independent of the
        /// Common objects that write the case.
        /// </summary>
        readonly IStorageModel model_ = ModelPool.CreateModel(ModelPool.ModelTypes.Old, ServiceEnum.VACService);

        /// <summary>
        /// Device (with a property) holding a folder, a binary and a table of every cell type;
        /// a bookmark on the table and an attachment.
        /// </summary>
        string MakeCase()
        {
            string file = PathOf("B.pds");
            Common.Model.New(file);
            Node device = Common.Data.AddNode("Device", true);
            // The property is added and then saved explicitly; the read side must show exactly one
            // key and value on Device.
            Common.Data.AddProperty("Vendor", device, "ACME");
            Common.Data.SaveProperty(device);
            Common.Data.SetTypes(device);
            Common.Data.SetTypes(Common.Data.AddNode("Calls", device, IconType.Folder, true));

            Node binary = Common.Data.AddNode("Dump", device, IconType.Binary, false);
            binary.DataEntity = new Value(Content, DataType.Binary, StorageType.Internal, binary);
            // Only Dump is checked; the test expects Dump Checked and Files, which is never set,
            // Unchecked.
            binary.Settings.CheckState = CheckState.Checked;
            Common.Data.SetTypes(binary);

            Node table = Common.Data.AddNode("Files", device, IconType.ICONTYPE_GRIDVALUE, false);
            GridValue grid = new GridValue(table);
            table.DataEntity = grid;
            byte[] png;
            // A 2 by 1 bitmap is encoded to PNG so that the Picture cell holds real image bytes;
            // the reading side must decode it back to that size.
            using (Bitmap bitmap = new Bitmap(2, 1))
            using (MemoryStream stream = new MemoryStream())
            {
                bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                png = stream.ToArray();
            }
            Row row = grid.AddRow();
            grid.AddValue(grid.AddColumn("Name"), row, "a.txt", DataType.Text);
            grid.AddValue(grid.AddColumn("Size"), row, 42, DataType.Number);
            grid.AddValue(grid.AddColumn("Made"), row, When, DataType.DateTime);
            grid.AddValue(grid.AddColumn("Picture"), row, png, DataType.Image);
            // The Data cell is built by hand: a binary Value with StorageType.View, parented to
            // the row and added to it directly rather than through AddValue. The reading side
            // shows it as the text Binary data.
            grid.AddColumn("Data");
            Value data = new Value(Content, DataType.Binary, StorageType.View, table);
            data.parent = row;
            row.AddValue(data);
            Common.Data.SetTypes(table);

            // The bookmark targets the table; the reading side must resolve it to the same Files
            // object.
            Common.View.AddBookmark(new Bookmark { Title = "mark", Node = table });
            File.WriteAllText(PathOf("note.txt"), "attached text");
            Common.View.AddAttachment(new Attachment(PathOf("note.txt"), "a note"));

            // Close ends the writing session before returning, so the reading model opens the
            // saved file by itself.
            Common.Model.Save();
            Common.Model.Close();
            return file;
        }

        /// <summary>
        /// Single throws unless the root holds exactly one child.
        /// </summary>
        TreeItem Device
        {
            get { return (TreeItem)model_.Root.Single(); }
        }

        /// <summary>
        /// Children come in the order Calls, Dump, Files, so index 2 is the table.
        /// </summary>
        OldData.Table Files
        {
            get { return (OldData.Table)Device.ElementAt(2); }
        }

        [Fact]
        public void OpenShowsTheCaseTreeWithTitlesKindsAndStates()
        {
            Assert.IsType<Model.Data.Storage.Old.StorageModel>(model_);
            Assert.True(model_.Open(MakeCase()));

            Assert.IsType<OldData.TreeItem>(Device);
            Assert.Equal("Device", Device.ToString());
            Assert.Equal("Vendor", Device.Properties.Single().Key.ToString());
            Assert.Equal("ACME", Device.Properties.Single().Value.ToString());
            List<AbstractItemModel> children = Device.ToList();
            Assert.Equal(new[] { "Calls", "Dump", "Files" }, children.Select(c => c.ToString()));
            Assert.IsType<OldData.TreeItem>(children[0]);
            Assert.IsType<OldData.Binary>(children[1]);
            Assert.IsType<OldData.Table>(children[2]);

            // Each child has its own check state, and a table's path ends in its id.
            Assert.Equal(CheckState.Checked, children[1].CheckState);
            Assert.Equal(CheckState.Unchecked, children[2].CheckState);
            // The last element of a table's path is its own ID.
            Assert.Equal(Files.ID, Files.GetPath().ToArray().Last());
        }

        [Fact]
        public void TableGivesColumnsRowsAndTypedCellsAndBinaryItsBytes()
        {
            model_.Open(MakeCase());

            Header header = Files.Header;
            // Header order is kept. Name and Data map to ColumnType.Column, while Size, Made and
            // Picture map to Number, Date and Image, following the DataType of their cells.
            Assert.Equal(new[] { "Name", "Size", "Made", "Picture", "Data" }, ((IEnumerable<Model.Data.Column>)header).Select(c => c.Cell.ToString()));
            Assert.Equal(new ColumnType[] { ColumnType.Column, ColumnType.Number, ColumnType.Date, ColumnType.Image, ColumnType.Column },
                ((IEnumerable<Model.Data.Column>)header).Select(c => c.ColumnType).ToArray());
            // Repeated ItemAt calls must return the same column instance rather than a new wrapper
            // each time.
            Assert.Same(header.ItemAt(0), header.ItemAt(0));

            // The table holds exactly one row, and the row must be the same object that ItemAt(0)
            // returns.
            Model.Data.Row row = (Model.Data.Row)((IEnumerable<AbstractItemModel>)Files).Single();
            Assert.Same(row, Files.ItemAt(0));
            Assert.Equal("a.txt", row.ItemAt(0).ToString());
            Assert.Equal(42, row.ItemAt(1).ToInt32());
            Assert.Equal(When.ToString(), row.ItemAt(2).ToDateTime().ToString());
            // An image cell's text is the word Image; its pixels are reached only through ToImage.
            Assert.Equal("Image", row.ItemAt(3).ToString());
            Assert.Equal(new Size(2, 1), row.ItemAt(3).ToImage().Size);
            Assert.Equal("Binary data", row.ItemAt(4).ToString());

            Binary dump = (Binary)Device.ElementAt(1);
            using (Stream stream = dump.ToStream())
            {
                MemoryStream copy = new MemoryStream();
                stream.CopyTo(copy);
                Assert.Equal(Content, copy.ToArray());
            }
            Assert.False(dump.IsEmpty());
        }

        [Fact]
        public void BookmarksAndAttachmentsComponentsEnumerateTheCase()
        {
            model_.Open(MakeCase());

            Model.Data.Bookmark mark = model_.Components.Bookmarks.Single();
            Assert.Equal("mark", mark.Title);
            Assert.Same(Files, mark.Node);
            Model.Data.Attachment note = model_.Components.Attachments.Single();
            Assert.Equal("note.txt", note.FileName);
            Assert.Equal("a note", note.Description);
        }

        [Fact]
        public void AlgorithmsSearchByIdAndCountSubNodesAndContinuedAcquisitions()
        {
            model_.Open(MakeCase());

            TreeItem calls = (TreeItem)Device.First();
            // Search walks down from the root by node ID; -5 matches no item, so the result is
            // null.
            Assert.Same(Files, model_.Algorithms.SearchItemByIdAlgorithm.Search(model_.Root, Files.Node.id));
            Assert.Same(calls, model_.Algorithms.SearchItemByIdAlgorithm.Search(model_.Root, calls.ID));
            Assert.Null(model_.Algorithms.SearchItemByIdAlgorithm.Search(model_.Root, -5));
            // Root has four descendants (Device, Calls, Dump and Files), and only Dump has the
            // Binary meaning.
            Assert.Equal(4, model_.Algorithms.SubNodesCountAlgorithm.Execute(model_.Root));
            Assert.Equal(1, model_.Algorithms.SubNodesCountAlgorithm.Execute(model_.Root, new[] { Meaning.Binary }));
            Assert.Equal(0, model_.Algorithms.SearchContinueAcqNodesAlgorithm.Count(model_.Root));
        }

        [Fact]
        public void CloseEmptiesTheModelAndAFileThatIsNoCaseIsRefused()
        {
            model_.Open(MakeCase());
            // After Close, the path is empty and the root has no children.
            model_.Close();
            Assert.Equal(string.Empty, model_.GetPath());
            Assert.False(model_.Root.HasChildren());

            string notCase = PathOf("C.pds");
            File.WriteAllText(notCase, "not a case");
            bool opened = false;
            // The handler records whether DatabaseOpened fires; a refused file must throw
            // ModelException with this message, never raise the event, and leave the path empty.
            model_.DatabaseOpened += name => opened = true;
            ModelException error = Assert.Throws<ModelException>(() => model_.Open(notCase));
            Assert.Equal("Application.CaseOpeningError", error.Message);
            Assert.False(opened);
            Assert.Equal(string.Empty, model_.GetPath());
        }
    }
}
