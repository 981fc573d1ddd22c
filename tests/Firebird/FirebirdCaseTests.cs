/*
 * Exercises Firebird case files end to end through ModelPool. It covers create, save, reopen,
 * save-as and read-only opening; the stored tree with tables, cells, binaries and properties; the
 * bookmark, attachment, case-info and sorter components; the search algorithms; hash validation;
 * the version updater; error reporting; and binary stream modes. Each instance has its own
 * temporary folder, and NewModel records every model so Dispose can close it before the folder is
 * deleted. Execute changes a closed case directly through the Firebird client, which shows how the
 * model reacts to a file altered behind its back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using FirebirdSql.Data.FirebirdClient;
using Model.Data;
using Model.Data.Components;
using Model.Data.Sorter;
using Model.Data.Storage;
using Model.Data.Storage.Firebird;
using Xunit;

namespace Tests.Firebird
{
    /// <summary>
    /// Firebird case files (003), made through ModelPool and the model's own factory in a temporary folder.
    /// </summary>
    public class FirebirdCaseTests : IDisposable
    {
        /// <summary>
        /// Database must come last, because callers append the file path to this prefix;
        /// ServerType=1 selects the embedded server.
        /// </summary>
        const string Connection = "ServerType=1;User=SYSDBA;Password=x;Dialect=3;Pooling=false;Charset=UTF8;Database=";

        readonly string dir_ = Path.Combine(Path.GetTempPath(), "firebird-tests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Holds every model made here, so Dispose can close each one even when a test stops
        /// partway through.
        /// </summary>
        readonly List<StorageModel> models_ = new List<StorageModel>();

        public FirebirdCaseTests()
        {
            Directory.CreateDirectory(dir_);
        }

        public void Dispose()
        {
            foreach (StorageModel model in models_)
                model.Close();
            Directory.Delete(dir_, true);
        }

        StorageModel NewModel()
        {
            StorageModel model = (StorageModel)ModelPool.CreateModel(ModelPool.ModelTypes.Firebird, ServiceEnum.DeviceSeizure);
            models_.Add(model);
            return model;
        }

        string PathOf(string name)
        {
            return Path.Combine(dir_, name);
        }

        StorageModel NewCase(string name)
        {
            // New is asserted so that a failure to create the file ends the test at once.
            StorageModel model = NewModel();
            Assert.True(model.New(PathOf(name)));
            return model;
        }

        /// <summary>
        /// Runs SQL on a closed case behind the model's back, through the file link a non-ASCII path needs.
        /// </summary>
        static void Execute(string path, string sql, bool writable = true, object id = null)
        {
            // The link is deleted in finally even when the SQL fails. For writes, the file is
            // first switched out of read-only mode; with writable false it is left as it is, so a
            // write is expected to throw. The @ID parameter is bound only when an id is given.
            string link;
            Model.FileLinker.FileLinker.GetFileLink(path, out link);
            try
            {
                if (writable)
                    Model.Data.Firebird.Utils.ModelUtils.SetAccessMode(Connection + link, false);
                using (FbConnection connection = new FbConnection(Connection + link))
                {
                    connection.Open();
                    using (FbCommand command = connection.CreateCommand())
                    {
                        command.CommandText = sql;
                        if (id != null)
                            command.Parameters.Add("@ID", id);
                        command.ExecuteNonQuery();
                    }
                }
            }
            finally
            {
                Model.FileLinker.FileLinker.DeleteFileLink();
            }
        }

        static string Name(AbstractItemModel item)
        {
            // The cast throws for any item that is not a TreeItem.
            return ((TreeItem)item).GetPath().FullBaseName;
        }

        static byte[] Png()
        {
            // Returns a new array on each call; the tests compare contents only.
            return new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0, 0, 0, 0x0D, 0x49, 0x48, 0x44, 0x52,
                0, 0, 0, 1, 0, 0, 0, 1, 8, 0, 0, 0, 0, 0x3A, 0x7E, 0x9B, 0x55 };
        }

        static byte[] ReadAll(Stream stream)
        {
            // Copies from the stream's current position to its end; the source stream stays open,
            // and the caller must dispose it.
            MemoryStream memory = new MemoryStream();
            stream.CopyTo(memory);
            return memory.ToArray();
        }

        static void SignTable(StorageModel model, Table table)
        {
            foreach (Row row in (TreeItem)table)
                foreach (Cell cell in row)
                {
                    // The cell bytes are pinned so their address stays fixed while the hash
                    // manager reads them, and the handle is freed right after each update.
                    GCHandle handle = GCHandle.Alloc(cell.ToArray(), GCHandleType.Pinned);
                    model.Services.HashManager.Update(handle.AddrOfPinnedObject(), cell.ToArray().Length);
                    handle.Free();
                }
            string sign;
            // Finalising with a zero pointer and zero length adds no data and returns the
            // signature over every cell fed above, in row and then cell order. That signature is
            // then stored under the table's ID.
            model.Services.HashManager.Finalize(IntPtr.Zero, 0, out sign);
            model.Services.HashManager.SetDigitalSignGrid(table.TableID, sign);
        }

        [Fact]
        public void NewSaveCloseOpenSaveAsAndReadOnlyOpen()
        {
            string path = PathOf("case.fdb");
            StorageModel model = NewCase("case.fdb");
            model.Factory.CreateTreeNode(model.Root, "Phone", Meaning.SeizedObject);
            // Creating a node marks the model dirty, and a successful Save clears the flag.
            Assert.True(model.IsDirty);
            Assert.True(model.Save());
            Assert.False(model.IsDirty);
            model.Close();

            Assert.True(model.Open(path));
            Assert.False(model.ReadOnlyMode);
            Assert.Equal(new[] { "Phone" }, model.Root.Select(Name));
            string copy = PathOf("copy.fdb");
            // SaveAs moves the model over to the copy, which then holds the same tree.
            Assert.True(model.SaveAs(copy));
            Assert.Equal(copy, model.GetPath());
            Assert.Equal(new[] { "Phone" }, model.Root.Select(Name));
            // SaveAs onto the first case's path, which already exists, returns false and leaves
            // the model on the copy.
            Assert.False(model.SaveAs(path));
            Assert.Equal(copy, model.GetPath());
            model.Close();

            // When the file attribute is read-only, Open still succeeds but in ReadOnlyMode, and a
            // write through the factory fails with an FbException.
            new FileInfo(copy).IsReadOnly = true;
            Assert.True(model.Open(copy));
            Assert.True(model.ReadOnlyMode);
            Assert.Throws<FbException>(() => model.Factory.CreateTreeNode(model.Root, "Card", Meaning.SeizedObject));
        }

        [Fact]
        public void TreeTablesBinariesAndPropertiesReadBackAfterReopen()
        {
            StorageModel model = NewCase("tree.fdb");
            Model.Data.Storage.Factory.IComponentFactory factory = model.Factory;
            TreeItem phone = factory.CreateTreeNode(model.Root, "Phone", Meaning.Folder);
            Table calls = factory.CreateTable(phone, "Calls");
            Column number = factory.CreateColumn(calls, factory.CreatePropertyCell("Number"), ColumnType.Column);
            Column length = factory.CreateColumn(calls, factory.CreatePropertyCell("Length"), ColumnType.Number);
            Column when = factory.CreateColumn(calls, factory.CreatePropertyCell("When"), ColumnType.Date);
            Row row = factory.CreateRow(calls);
            factory.CreateCell(row, number, DataType.Text, "+123");
            // The three CreateCell overloads store text, a number and a date. After reopening,
            // they are read back through ToString, ToInt32 and ToDateTime.
            factory.CreateCell(row, length, 42);
            factory.CreateCell(row, when, new DateTimeContainer(2020, 1, 2, 3, 4, 5, 6, 0));
            Binary photo = factory.CreateBinary(phone, "photo.png");
            using (Stream stream = factory.CreateBinaryStream(photo, Binary.AccessMode.Write, Binary.NoCache))
                stream.Write(Png(), 0, Png().Length);
            phone.Properties.Insert("Owner", "John");
            calls.CheckState = CheckState.Checked;
            calls.InternalInfo = new InternalInfo((PluginIdEnum)7) { FeatureName = "Calls", FullAcquired = false, BinarySize = 1234 };
            // Renaming through the path object before Save is what makes the reopened node read
            // Phone 1.
            phone.GetPath().FullBaseName = "Phone 1";
            Assert.True(model.Save());
            model.Close();

            Assert.True(model.Open(PathOf("tree.fdb")));
            TreeItem phone1 = (TreeItem)model.Root.Single();
            Assert.Equal("Phone 1", Name(phone1));
            Assert.Equal(new[] { "Calls", "photo.png" }, phone1.Select(Name));
            // The table and the binary are both counted as significant sub-items.
            Assert.Equal(2, model.Factory.Utils.GetSignificantSubItems(phone1));
            Table table = phone1.OfType<Table>().Single();
            Assert.Equal(CheckState.Checked, table.CheckState);
            Assert.Equal("Calls", table.InternalInfo.FeatureName);
            Assert.False(table.InternalInfo.FullAcquired);
            Assert.Equal(1234UL, table.InternalInfo.BinarySize);
            Assert.Equal(new[] { "Number", "Length", "When" }, table.Header.Select(column => column.Cell.ToString()));
            Assert.Equal(1, table.SubItemsCount);
            // An index past the last row returns null rather than throwing.
            Assert.Null(table.ItemAt(1));
            List<Cell> cells = table.ItemAt(0).ToList();
            Assert.Equal("+123", cells[0].ToString());
            Assert.Equal(42, cells[1].ToInt32());
            Assert.Equal(2020, cells[2].ToDateTime().InternalDateTime.Year);
            Binary binary = phone1.OfType<Binary>().Single();
            Assert.Equal(IconType.LongImage, binary.Icon);
            // Reading with a cache argument of 4 instead of NoCache, and reading through ToStream,
            // both return the full content.
            using (Stream stream = model.Factory.CreateBinaryStream(binary, Binary.AccessMode.Read, 4))
                Assert.Equal(Png(), ReadAll(stream));
            using (Stream stream = binary.ToStream())
                Assert.Equal(Png(), ReadAll(stream));
            Assert.Equal("John", phone1.Properties.Single(pair => pair.Key.ToString() == "Owner").Value.ToString());
            // ExpandPath resolves the binary's path back to the very same object held in the tree.
            Assert.Same(binary, model.Root.ExpandPath(binary.GetPath()));
        }

        [Fact]
        public void BookmarksAttachmentsCaseInfoAndSorterReadBack()
        {
            string path = PathOf("components.fdb");
            StorageModel model = NewCase("components.fdb");
            Model.Data.Storage.Factory.IComponentFactory factory = model.Factory;
            TreeItem phone = factory.CreateTreeNode(model.Root, "Phone", Meaning.SeizedObject);
            Binary photo = factory.CreateBinary(phone, "photo.png");
            using (Stream stream = factory.CreateBinaryStream(photo, Binary.AccessMode.Write, Binary.NoCache))
                stream.Write(Png(), 0, Png().Length);
            Bookmark bookmark = factory.CreateBookmark(photo, null, "Face");
            bookmark.Properties = factory.CreateBookmarkProperty(bookmark);
            model.Components.Bookmarks.Add(bookmark);
            model.Components.Attachments.Add(factory.CreateAttachment("/cases/warrant.txt", "Warrant", new MemoryStream(new byte[] { 1, 2, 3 })));
            model.Components.Attachments.Add(factory.CreateAttachment("/cases/note.txt", "Note", new MemoryStream(new byte[] { 4 })));
            CaseInfo caseInfo = model.Components.CaseInfo.GetCaseInfo();
            caseInfo.CASE_NUMBER = "2020-17";
            model.Components.CaseInfo.Update(caseInfo);
            SorterComponent sorter = model.Components.Sorter;
            // LoadData fills the sorter's categories before one is searched; First throws if there
            // is no Pictures category.
            sorter.LoadData();
            Category pictures = sorter.First(category => category.CategoryType == CategoryType.Pictures);
            NodeLink link = new NodeLink(0, null, "photo.png", new DetectInfo(photo.ID, CategoryType.Pictures, 0, 33), "photo-thumb", model);
            pictures.Nodes.Add(link);
            Assert.True(model.Save());
            // The thumbnail is written after Save, under the key named in the NodeLink.
            using (Stream stream = model.Components.Sorter.GetWriteStream("photo-thumb"))
                stream.Write(new byte[] { 7, 8, 9 }, 0, 3);
            sorter.LoadData();
            // Reloading keeps the same link object in the category instead of adding a copy.
            Assert.Same(link, pictures.Nodes.Single());
            model.Close();

            Assert.True(model.Open(path));
            Bookmark face = model.Components.Bookmarks.Single();
            Assert.Equal("Face", face.Title);
            // After reopening, the bookmark's node is the same object as the photo reached through
            // the tree.
            Assert.Same(((TreeItem)model.Root.Single()).Single(), face.Node);
            Assert.Equal(new[] { "warrant.txt", "note.txt" }, model.Components.Attachments.Select(attachment => attachment.FileName));
            Attachment warrant = model.Components.Attachments.First();
            Assert.Equal("Warrant", warrant.Description);
            // The warrant was created from a three-byte stream, and its last property is expected
            // to read 3.
            Assert.Equal("3", warrant.Properties.Last().Value.ToString());
            model.Components.Attachments.Update(model.Components.Attachments.Last(), "Note 2");
            Assert.True(model.Save());
            model.Components.Attachments.Delete(warrant);
            Assert.Equal("2020-17", model.Components.CaseInfo.GetCaseInfo().CASE_NUMBER);
            sorter = model.Components.Sorter;
            using (Stream stream = sorter.GetReadStream("photo-thumb"))
                Assert.Equal(new byte[] { 7, 8, 9 }, ReadAll(stream));
            sorter.LoadData();
            // Loading twice must not duplicate links, or the Single call below would throw.
            sorter.LoadData();
            NodeLink stored = sorter.First(category => category.CategoryType == CategoryType.Pictures).Nodes.Single();
            Assert.Equal("photo.png", stored.Title);
            // The ID taken from the photo before closing still identifies it after reopening.
            Assert.Equal(photo.ID, sorter.GetAllBinaries().Single().dsItemId);
            Binary binary = (Binary)((TreeItem)model.Root.Single()).Single();
            using (Stream stream = binary.ToStream())
                Assert.Equal(Png(), ReadAll(stream));
            // After the sorter is cleared and the case saved, the next reopen shows no links; the
            // attachment deletion and the new description also show there.
            sorter.Clear();
            Assert.True(model.Save());
            model.Close();

            Assert.True(model.Open(path));
            Assert.Equal(new[] { "Note 2" }, model.Components.Attachments.Select(attachment => attachment.Description));
            model.Components.Sorter.LoadData();
            Assert.Empty(model.Components.Sorter.SelectMany(category => category.Nodes));
        }

        [Fact]
        public void AlgorithmsFindItemsContinueAcquisitionSubItemsAndCheckedNodes()
        {
            StorageModel model = NewCase("algorithms.fdb");
            TreeItem phone = model.Factory.CreateTreeNode(model.Root, "Phone", Meaning.SeizedObject);
            Table calls = model.Factory.CreateTable(phone, "Calls");
            Binary photo = model.Factory.CreateBinary(phone, "photo.png");
            // This InternalInfo is what puts the photo in the continue-acquisition search results.
            // The checked table is what the checked-node search returns.
            photo.InternalInfo = new InternalInfo((PluginIdEnum)0);
            calls.CheckState = CheckState.Checked;
            Assert.True(model.Save());
            model.Close();
            Assert.True(model.Open(PathOf("algorithms.fdb")));

            TreeItem found = model.Algorithms.SearchItemByIdAlgorithm.Search(model.Root, photo.ID);
            Assert.Equal("photo.png", Name(found));
            // An ID that no item has returns null.
            Assert.Null(model.Algorithms.SearchItemByIdAlgorithm.Search(model.Root, 999));
            Assert.Equal(new[] { "photo.png" }, model.Algorithms.SearchContinueAcqNodesAlgorithm.Search(model.Root).Select(Name));
            Assert.Equal(1, model.Algorithms.SearchContinueAcqNodesAlgorithm.Count(model.Root));
            // With both meanings, the table and the binary are counted; with the table meaning
            // alone, only the table is.
            Assert.Equal(2, model.Algorithms.SubNodesCountAlgorithm.Execute(model.Root, new[] { Meaning.MeaningBinary, Meaning.MeaningTable }));
            Assert.Equal(1, model.Algorithms.SubNodesCountAlgorithm.Execute(model.Root, new[] { Meaning.MeaningTable }));
            Assert.Equal(new[] { "Calls" }, model.Algorithms.SearchCheckedNodesAlgorithm.Search(model.Root).Select(Name));
        }

        [Fact]
        public void ValidateDatabasePassesOnASavedCaseAndFailsAfterTheFileIsChanged()
        {
            string path = PathOf("hash.fdb");
            StorageModel model = NewCase("hash.fdb");
            TreeItem phone = model.Factory.CreateTreeNode(model.Root, "Phone", Meaning.SeizedObject);
            Table calls = model.Factory.CreateTable(phone, "Calls");
            Column number = model.Factory.CreateColumn(calls, model.Factory.CreatePropertyCell("Number"), ColumnType.Column);
            model.Factory.CreateCell(model.Factory.CreateRow(calls), number, DataType.Text, "+123");
            Binary photo = model.Factory.CreateBinary(phone, "photo.png");
            using (Stream stream = model.Factory.CreateBinaryStream(photo, Binary.AccessMode.Write, Binary.NoCache))
                stream.Write(Png(), 0, Png().Length);
            // The table is signed before Save, and ValidateDatabase then returns true.
            SignTable(model, calls);
            Assert.True(model.Save());
            Assert.True(model.Services.HashManager.ValidateDatabase());
            model.Close();

            // The item's name is changed directly in the database while the model is closed, and
            // after reopening, ValidateDatabase returns false.
            Execute(path, "UPDATE DSITEMS SET NAME = 'Card' WHERE ID = @ID", id: phone.ID);
            Assert.True(model.Open(path));
            Assert.False(model.Services.HashManager.ValidateDatabase());
        }

        [Fact]
        public void UpdaterBringsAnOlderCaseToTheLatestVersionAndLeavesItReadOnly()
        {
            // The file name is non-ASCII, which is why Execute goes through a file link rather
            // than using the path directly.
            string path = PathOf("\u0441\u0442\u0430\u0440\u044b\u0439.fdb");
            StorageModel model = NewModel();
            Assert.True(model.New(path));
            Binary photo = model.Factory.CreateBinary(model.Factory.CreateTreeNode(model.Root, "Phone", Meaning.SeizedObject), "photo.png");
            Bookmark bookmark = model.Factory.CreateBookmark(photo, null, "Face");
            bookmark.Properties = model.Factory.CreateBookmarkProperty(bookmark);
            Assert.True(model.Save());
            string latest = model.Version;
            model.Close();
            // Dropping a stored procedure and writing an older version number make the case look
            // older than the model.
            Execute(path, "DROP PROCEDURE GET_DATAS_INFO_BOOKMARKS");
            Execute(path, "UPDATE VERSION SET FILE_VERSION = '1.0.1.0'");

            Model.Services.Updater updater = model.Services.Updater;
            Assert.True(updater.NeedToUpdate(path));
            Assert.True(updater.CanUpdate(path));
            // Run brings the file up to the current version, after which NeedToUpdate is false.
            updater.Run(path);
            Assert.False(updater.NeedToUpdate(path));
            Assert.True(NewCase("\u043d\u043e\u0432\u044b\u0439.fdb").Save());
            // A write made without first switching the access mode fails, so the updated file is
            // left read-only.
            Assert.Throws<FbException>(() => Execute(path, "UPDATE VERSION SET FILE_VERSION = FILE_VERSION", false));
            Assert.True(model.Open(path));
            Assert.Equal(latest, model.Version);
            // The updated case opens at the version captured before, and its hashes still
            // validate.
            Assert.True(model.Services.HashManager.ValidateDatabase());
            model.Close();
            Execute(path, "UPDATE VERSION SET FILE_VERSION = '9.9.9.9'");
            // A version number above the latest makes Run throw a ModelException, and the file is
            // still read-only afterwards.
            Assert.Throws<Model.Utils.ModelException>(() => updater.Run(path));
            Assert.Empty(model.GetPath());
            Assert.Throws<FbException>(() => Execute(path, "UPDATE VERSION SET FILE_VERSION = FILE_VERSION", false));
        }

        [Fact]
        public void OpeningAFileThatIsNotACaseReportsAModelError()
        {
            string path = PathOf("notes.txt");
            File.WriteAllText(path, "not a case");
            StorageModel model = NewModel();
            List<ModelError> errors = new List<ModelError>();
            // Errors arrive through the Error event, which is collected here by subscribing the
            // list's Add method.
            model.Error += errors.Add;
            Assert.False(model.Open(path));
            // Opening a text file returns false and raises exactly one error, of class
            // CANNOT_LOAD_LIB.
            Assert.Equal(ModelError.ClassError.CANNOT_LOAD_LIB, errors.Single().Class);
        }

        [Fact]
        public void Link2SetAccessModeSwitchesTheCaseFileBetweenReadOnlyAndWritable()
        {
            string path = PathOf("link2.fdb");
            NewCase("link2.fdb").Close();
            using (FbConnection connection = new FbConnection(Connection + path))
            using (FbCommand command = connection.CreateCommand())
            {
                command.CommandText = "UPDATE VERSION SET FILE_VERSION = FILE_VERSION";
                // Passing false makes the file writable, and passing true makes it read-only. The
                // connection is closed before the switch back and opened again afterwards, and the
                // write then fails.
                Model.Data.Link2.Utils.ModelUtils.SetAccessMode(Connection + path, false);
                connection.Open();
                command.ExecuteNonQuery();
                connection.Close();
                Model.Data.Link2.Utils.ModelUtils.SetAccessMode(Connection + path, true);
                connection.Open();
                Assert.Throws<FbException>(() => command.ExecuteNonQuery());
            }
        }

        [Fact]
        public void AppendIsRefusedOnABinaryWithContentOnly()
        {
            StorageModel model = NewCase("append.fdb");
            TreeItem phone = model.Factory.CreateTreeNode(model.Root, "Phone", Meaning.SeizedObject);
            Binary photo = model.Factory.CreateBinary(phone, "photo.png");
            // Append on a binary that has no content works as a write.
            using (Stream stream = model.Factory.CreateBinaryStream(photo, Binary.AccessMode.Append, Binary.NoCache))
                stream.Write(Png(), 0, Png().Length);
            // Once the binary has content, Append fails with NotImplementedException, both for a
            // new stream and when a closed stream is reopened.
            Assert.Throws<NotImplementedException>(() => model.Factory.CreateBinaryStream(photo, Binary.AccessMode.Append, Binary.NoCache));
            Model.Data.Firebird.BinaryStream reopened = (Model.Data.Firebird.BinaryStream)model.Factory.CreateBinaryStream(photo, Binary.AccessMode.Read, Binary.NoCache);
            reopened.Close();
            Assert.Throws<NotImplementedException>(() => reopened.Open(Binary.AccessMode.Append));
            // Reopening the same stream object in Write mode replaces the content, leaving only
            // the two new bytes.
            reopened.Open(Binary.AccessMode.Write);
            reopened.Write(new byte[] { 1, 2 }, 0, 2);
            reopened.Close();
            Assert.Equal(new byte[] { 1, 2 }, ReadAll(photo.ToStream()));
        }
    }
}
