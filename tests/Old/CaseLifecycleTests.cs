/*
 * Exercises the old .pds case format through the static Common facade. Each test builds a case in
 * memory, saves it, opens it again from its files and checks that what comes back matches what was
 * built. The first test covers nodes, a property grid, binary values in each of three storage
 * kinds and a data grid. The second covers deleted nodes, check states and bookmarks.
 */
using System.IO;
using GALRALIX.DatabaseModel;
using GALRALIX.DatabaseModel.Database;
using Model.Data;
using Xunit;
using Bookmark = GALRALIX.DatabaseModel.Database.Bookmark;
using Row = GALRALIX.DatabaseModel.Database.Row;
using Column = GALRALIX.DatabaseModel.Database.Column;
using DataType = GALRALIX.DatabaseModel.DataType;

namespace BackEnd.Tests.Old
{
    [Collection("Old case")]
    public class CaseLifecycleTests : OldCase
    {
        /// <summary>
        /// Copies the whole of a value's stream into a byte array. OpenStream must come first
        /// because Stream is read right after it, and CloseStream sits in finally so the stream is
        /// closed even if CopyTo throws.
        /// </summary>
        static byte[] Read(Value value)
        {
            value.OpenStream();
            try
            {
                MemoryStream copy = new MemoryStream();
                value.Stream.CopyTo(copy);
                return copy.ToArray();
            }
            finally
            {
                value.CloseStream();
            }
        }

        [Fact]
        public void NewCaseKeepsNodesPropertiesGridsAndValuesOfEveryStorageAcrossReopen()
        {
            string file = PathOf("B.pds");
            Common.Model.New(file);

            Node device = Common.Data.AddNode("Device", true);
            // Vendor is stored as text and Count as a number. After reopen they are read back from
            // rows 0 and 1, column 1, of the device's property grid.
            Common.Data.AddProperty("Vendor", device, "ACME");
            Common.Data.AddProperty("Count", device, 7);
            Common.Data.SaveProperty(device);
            Common.Data.SetTypes(device);

            StorageType[] storages = { StorageType.Internal, StorageType.External, StorageType.View };
            foreach (StorageType storage in storages)
            {
                Node node = Common.Data.AddNode(storage.ToString(), device, IconType.Locked, false);
                // The third byte is the storage kind cast to byte, so the three payloads differ
                // and a value read back from the wrong node fails the final comparison.
                node.DataEntity = new Value(new byte[] { 1, 2, (byte)storage, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17 }, DataType.Binary, storage, node);
                Common.Data.SetTypes(node);
            }

            Node table = Common.Data.AddNode("Table", device, IconType.Locked, false);
            GridValue grid = new GridValue(table);
            table.DataEntity = grid;
            Column name = grid.AddColumn("Name");
            Column size = grid.AddColumn("Size");
            Row row = grid.AddRow();
            grid.AddValue(name, row, "a.txt", DataType.Text);
            grid.AddValue(size, row, 42, DataType.Number);
            Common.Data.SetTypes(table);

            // Both Save and Close run before the hash file beside the case is expected to exist.
            Common.Model.Save();
            Common.Model.Close();
            Assert.True(File.Exists(PathOf("B.pds.hash")));

            Common.Model.Open(file);
            Node read = Common.Data.Root.Nodes[0];
            Assert.Equal("Device", read.Title);
            GridValue properties = (GridValue)read.Property.DataEntity;
            Assert.Equal("ACME", properties.Rows[0].Values[1].Link);
            Assert.Equal(7, properties.Rows[1].Values[1].Number);

            Assert.Equal(new[] { "Internal", "External", "View", "Table" }, new[] { read.Nodes[0].Title, read.Nodes[1].Title, read.Nodes[2].Title, read.Nodes[3].Title });
            foreach (StorageType storage in storages)
            {
                // Indexing by the enum's integer value assumes Internal, External and View number
                // 0, 1 and 2, the order the nodes were added in; the title check above confirms
                // that order.
                Value value = (Value)read.Nodes[(int)storage].DataEntity;
                Assert.Equal(storage, value.StorageType);
                Assert.Equal(new byte[] { 1, 2, (byte)storage, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17 }, Read(value));
            }

            GridValue readGrid = (GridValue)read.Nodes[3].DataEntity;
            Assert.Equal("a.txt", readGrid.GetValue(readGrid.Columns["Name"], readGrid.Rows[0]).Link);
            Assert.Equal(42, readGrid.GetValue(readGrid.Columns["Size"], readGrid.Rows[0]).Number);
            // Asking Utils.Copy for more than a three-byte source holds must throw
            // EndOfStreamException rather than return a short copy.
            Assert.Throws<EndOfStreamException>(() => GALRALIX.DatabaseModel.Disk.Utils.Copy(new MemoryStream(new byte[3]), 1, new MemoryStream(), 5));
        }

        [Fact]
        public void SaveDropsDeletedNodesAndKeepsTheViewOfTheOthers()
        {
            Common.Model.New(PathOf("B.pds"));
            Node gone = Common.Data.AddNode("Gone", true);
            Node kept = Common.Data.AddNode("Kept", true);
            Common.Data.SetTypes(gone);
            Common.Data.SetTypes(kept);
            kept.Settings.CheckState = CheckState.Checked;
            Common.View.AddBookmark(new Bookmark { Title = "mark", Node = kept });

            // The node is only flagged as deleted and stays in the tree; Save is expected to leave
            // it out, so only Kept comes back after Reopen.
            gone.Deleted = true;
            Common.Model.Save();
            Reopen();

            Node read = Assert.Single(Common.Data.Root.Nodes);
            Assert.Equal(CheckState.Checked, read.Settings.CheckState);
            // Assert.Same requires the reopened bookmark to point at the very node instance loaded
            // into the tree, not at an equal copy.
            Assert.Same(read, Assert.Single(Common.View.GetBookmarks()).Node);
        }
    }
}
