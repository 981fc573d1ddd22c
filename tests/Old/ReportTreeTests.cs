/*
 * Checks that GetStorageRootNode copies the open case into a report tree, either whole or limited
 * to checked items. The test builds a device with two child nodes, one of which holds a two-row
 * grid, and marks only Kept and the grid's first row as checked. It then compares the node and row
 * counts of both copies.
 */
using ExportLibrary;
using GALRALIX.DatabaseModel;
using GALRALIX.DatabaseModel.Database;
using Model.Data;
using Xunit;
using Row = GALRALIX.DatabaseModel.Database.Row;
using Column = GALRALIX.DatabaseModel.Database.Column;
using DataType = GALRALIX.DatabaseModel.DataType;

namespace BackEnd.Tests.Old
{
    [Collection("Old case")]
    public class ReportTreeTests : OldCase
    {
        [Fact]
        public void StorageRootNodeCopiesTheWholeOrTheCheckedTree()
        {
            Common.Model.New(PathOf("B.pds"));
            Node device = Common.Data.AddNode("Device", true);
            Node kept = Common.Data.AddNode("Kept", device, IconType.Locked, false);
            Node left = Common.Data.AddNode("Left", device, IconType.Locked, false);
            GridValue grid = new GridValue(kept);
            kept.DataEntity = grid;
            grid.AddColumn("Name");
            foreach (string name in new[] { "checked", "unchecked" })
                grid.AddValue(grid.Columns[0], grid.AddRow(), name, DataType.Text);
            // The device is Indeterminate rather than Checked, yet its checked child must still
            // come through in the selected copy.
            device.Settings.CheckState = CheckState.Indeterminate;
            kept.Settings.CheckState = CheckState.Checked;
            grid.Rows[0].Settings.CheckState = CheckState.Checked;
            ReportSettings settings = new ReportSettings("r.html", "r.xsl", true, "HTML", "app", false, false, false, false, null, true, false, true);

            Node whole = Common.Model.GetStorageRootNode(false, true, settings);
            Assert.Equal(2, whole.Nodes[0].Nodes.Count);
            Assert.Equal(2, ((GridValue)whole.Nodes[0].Nodes[0].DataEntity).Rows.Count);

            // With true, Left is dropped because it was never checked, and the grid keeps only its
            // checked row.
            Node selected = Common.Model.GetStorageRootNode(true, true, settings);
            Assert.Single(selected.Nodes[0].Nodes);
            GridValue rows = (GridValue)selected.Nodes[0].Nodes[0].DataEntity;
            Assert.Equal("checked", rows.Rows[0].Values[0].Link);
            Assert.Single(rows.Rows);
        }
    }
}
