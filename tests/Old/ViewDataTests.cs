/*
 * Builds a case with every kind of view data (bookmarks, attachments, a find result, case info,
 * search settings and sorter categories), saves it, reopens it through the OldCase base and checks
 * that each piece reads back. NewBookmark supplies bookmark content. The single test first changes
 * the view by adding, deleting, updating and sorting, all before the one Save and Reopen, so the
 * assertions see only what was persisted. The collection attribute puts it in the same xUnit
 * collection as the other old-case tests, so they run one after another against the shared Common
 * objects.
 */
using System.IO;
using GALRALIX.DatabaseModel;
using GALRALIX.DatabaseModel.Database;
using Model.Data;
using Xunit;
using Row = GALRALIX.DatabaseModel.Database.Row;
using Attachment = GALRALIX.DatabaseModel.Database.Attachment;
using Column = GALRALIX.DatabaseModel.Database.Column;
using Bookmark = GALRALIX.DatabaseModel.Database.Bookmark;
using DataType = GALRALIX.DatabaseModel.DataType;
using FindResult = GALRALIX.DatabaseModel.Database.FindResult;

namespace BackEnd.Tests.Old
{
    [Collection("Old case")]
    public class ViewDataTests : OldCase
    {
        /// <summary>
        /// Gives each bookmark a two-column grid with five rows. Every first cell holds the same
        /// text. The second cells hold, in turn, the node title, a text built from the bookmark
        /// title, an empty string and two numeric strings, so a saved bookmark carries a real grid.
        /// </summary>
        static Bookmark NewBookmark(string title, Node node)
        {
            GridValue grid = new GridValue();
            grid.AddColumn("Name");
            grid.AddColumn("Value");
            foreach (string text in new[] { node.Title, "about " + title, "", "2020", "2021" })
            {
                Row row = grid.AddRow();
                grid.AddValue(grid.Columns[0], row, "field", DataType.Text);
                grid.AddValue(grid.Columns[1], row, text, DataType.Text);
            }
            return new Bookmark { Title = title, Node = node, GridValue = grid };
        }

        [Fact]
        public void BookmarksAttachmentsFindResultsCaseInfoSearchAndSorterAreSavedAndReadBack()
        {
            Common.Model.New(PathOf("B.pds"));
            Node node = Common.Data.AddNode("Device", true);
            Common.Data.SetTypes(node);
            // Exactly one column setting is added with IsSortedColumn true; after reopening, the
            // test expects that single setting to read back with the flag false.
            node.Settings.GridColumnsSettings.Add(new GridColumnSettings { IsSortedColumn = true });
            View view = Common.View;

            view.AddBookmark(NewBookmark("zeta", node));
            view.AddBookmark(NewBookmark("alpha", node));
            // Adding and then deleting a third bookmark checks that the deletion is persisted too,
            // since only two bookmarks come back.
            Bookmark gone = NewBookmark("gone", node);
            view.AddBookmark(gone);
            view.DeleteBookmark(gone);
            // Sorting happens only afterwards, so index 0 here is zeta, the first one added; after
            // the name sort it moves to index 1, which is where the Selection end of 9 is checked.
            Bookmark stored = view.GetBookmarks()[0];
            stored.Selection = new Selection(3, 9);
            view.UpdateBookmark(stored);
            view.Bookmarks.SortByName();

            string attached = PathOf("note.txt");
            File.WriteAllText(attached, "attached text");
            // Both attachments point to the same file; deleting the second leaves a single one,
            // described as a note.
            view.AddAttachment(new Attachment(attached, "a note"));
            view.AddAttachment(new Attachment(attached, "dropped"));
            view.DeleteAttachment(view.Attachments[1]);

            FindResult found = new FindResult();
            found.Nodes.Add(node);
            view.AddFindResult(found);
            GridValue caseGrid = new GridValue();
            caseGrid.AddColumn("Name");
            caseGrid.AddRow();
            caseGrid.AddValue(caseGrid.Columns[0], caseGrid.Rows[0], "Case 12", DataType.Text);
            view.CaseInfo.GridValue = caseGrid;
            view.SearchSettings.FileMask = "*.txt";
            // A fresh SortedData with its categories loaded is assigned before the save; after
            // reopening, Categories and CountCategories must both be 13.
            Common.SortedData = new SortedData();
            Common.SortedData.LoadCategories();

            Common.Model.Save();
            Reopen();
            // Reopen loads the file anew, so the view is fetched again rather than reusing the
            // earlier reference.
            view = Common.View;

            Assert.Equal(new[] { "alpha", "zeta" }, new[] { view.GetBookmarks()[0].Title, view.GetBookmarks()[1].Title });
            // Assert.Same requires the bookmark's node to resolve to the very object in the
            // reloaded tree, not to a separate copy.
            Assert.Same(Common.Data.Root.Nodes[0], view.GetBookmarks()[0].Node);
            Assert.False(((GridColumnSettings)Assert.Single(Common.Data.Root.Nodes[0].Settings.GridColumnsSettings)).IsSortedColumn);
            Assert.Equal(9, view.GetBookmarks()[1].Selection.End);
            Assert.Single(view.Attachments);
            Assert.Equal("a note", view.Attachments[0].Description);
            Attachment note = view.Attachments[0];
            // Passes only if an Attachment built separately from the read-back file name,
            // description, creation time and size counts as equal to the stored one.
            Assert.Contains(new Attachment { FileName = note.FileName, Description = "a note", CreationTime = note.CreationTime, FileSize = note.FileSize }, view.Attachments);
            // The stream must yield the text written to note.txt before the save.
            using (StreamReader reader = new StreamReader(view.Attachments[0].GetStream()))
                Assert.Equal("attached text", reader.ReadToEnd());
            Assert.Equal("Device", Assert.Single(Assert.Single(view.FindResults).Nodes).Title);
            // The case info cell's text comes back through its Link.
            Assert.Equal("Case 12", view.CaseInfo.GridValue.Rows[0].Values[0].Link);
            Assert.Equal("*.txt", view.SearchSettings.FileMask);
            Assert.Equal(13, Common.SortedData.Categories.Count);
            Assert.Equal(13, Common.SortedData.CountCategories);
        }
    }
}
