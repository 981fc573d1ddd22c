using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Model.Data;
using Model.Data.Collections;
using Model.Data.Storage;
using Model.Data.Utils;
using Model.Utils;
using Xunit;

namespace BackEnd.Tests.Core
{
    public class CoreTests
    {
        class TitledBookmark : Bookmark
        {
            public TitledBookmark(string title) : base(title) { }
            public override AbstractItemModel Value { get { return value_; } }
            public override Selection Selection { get { return selection_; } set { selection_ = value; } }
            public override string Title { get { return title_; } set { title_ = value; } }
            public override string Description { get { return description_; } set { description_ = value; } }
            public override TreeItem Node { get { return node_; } set { node_ = value; } }
            public override Properties Properties { get { return properties_; } set { properties_ = value; } }
            public override void Commit() { }
            public override bool CanFetchMore() { return false; }
            public override void FetchMore(out AbstractItemModel model) { model = null; }
        }

        [Fact]
        public void BookmarksSortByTitle()
        {
            List<Bookmark> bookmarks = new List<Bookmark> { new TitledBookmark("b"), new TitledBookmark("c"), new TitledBookmark("a") };
            bookmarks.Sort(new BookmarkNameComparer());
            Assert.Equal(new[] { "a", "b", "c" }, bookmarks.ConvertAll(b => b.Title));
            Assert.Equal(IconType.Book, bookmarks[0].Icon);
            Assert.Equal("a", bookmarks[0].ToString());
        }

        [Fact]
        public void CollectionRaisesEventsAroundEachChange()
        {
            CollectionWithEvents<string> list = new CollectionWithEvents<string>();
            List<string> log = new List<string>();
            list.Inserting += (i, v) => log.Add("inserting " + i + v + list.Count);
            list.Inserted += (i, v) => log.Add("inserted " + i + v + list.Count);
            list.Removing += (i, v) => log.Add("removing " + i + v + list.Count);
            list.Removed += (i, v) => log.Add("removed " + i + v + list.Count);
            list.Clearing += () => log.Add("clearing " + list.Count);
            list.Cleared += () => log.Add("cleared " + list.Count);

            list.Add("x");
            list.Add("y");
            Assert.True(list.Remove("x"));
            Assert.False(list.Remove("z"));
            list.Clear();
            Assert.Equal(new[] { "inserting 0x0", "inserted 0x1", "inserting 1y1", "inserted 1y2",
                "removing 0x2", "removed 0x1", "clearing 1", "cleared 0" }, log);

            list.Inserting += (i, v) => { throw new InvalidOperationException(); };
            Assert.Throws<InvalidOperationException>(() => list.Add("w"));
            Assert.Empty(list);
        }

        [Fact]
        public void SelectionEqualityIgnoresEncoding()
        {
            Assert.True(new Selection().IsEmpty);
            Selection range = new Selection(4, 10);
            Assert.False(range.IsEmpty);
            Assert.Equal("ASCII", range.Encoding);
            Selection other = new Selection(4, 10) { Encoding = "UTF-16" };
            Assert.Equal(range, other);
            Assert.Equal(range.GetHashCode(), other.GetHashCode());
            Assert.NotEqual(range, new Selection(4, 11));
        }

        [Fact]
        public void SearchSettingsCloneIsDeep()
        {
            SearchSettings settings = new SearchSettings { SearchHexExpression = new byte[] { 1, 2 }, MatchCase = true, SaveHistory = false };
            SearchSettings copy = (SearchSettings)settings.Clone();
            copy.SearchHexExpression[0] = 9;
            Assert.Equal(1, settings.SearchHexExpression[0]);
            Assert.True(copy.MatchCase);
            Assert.False(copy.SaveHistory);
            Assert.Equal("*.*", copy.FileMask);
            Assert.Null(((SearchSettings)new SearchSettings().Clone()).SearchHexExpression);
        }

        [Fact]
        public void ModelExceptionCarriesErrorAndStatus()
        {
            ModelError error = new ModelError(335544344, ModelError.ClassError.CANNOT_LOAD_LIB, "Model.Error.ConnectionFailed");
            ModelException withError = new ModelException("Model.Error.ConnectionFailed", error);
            Assert.True(withError.IsParametrized);
            Assert.Same(error, withError.Param);
            Assert.Equal("Model.Error.ConnectionFailed", withError.FormattedMessage);
            Assert.Equal(Status.StatusType.Failed, withError.Status.Type);
            Assert.False(new ModelException("plain").IsParametrized);

            ModelException withStatus = new ModelException(new Status(Status.StatusType.Abort, "result", "action", "advice"));
            Assert.Null(withStatus.FormattedMessage);
            Assert.Equal(Status.StatusType.Abort, withStatus.Status.Type);

            // The marshalled struct has a fixed size: an int and three 1024-character buffers.
            Assert.Equal(4 + 3 * 1024 * 2, Marshal.SizeOf(typeof(Status)));
            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Status)));
            Marshal.StructureToPtr(withStatus.Status, ptr, false);
            Status back = (Status)Marshal.PtrToStructure(ptr, typeof(Status));
            Marshal.FreeHGlobal(ptr);
            Assert.Equal("advice", back.Advice);
            Assert.Equal(Status.StatusType.Abort, back.Type);
        }
    }
}
