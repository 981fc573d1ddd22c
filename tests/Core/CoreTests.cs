/*
 * Checks how each bookmark comparer orders bookmarks and in what order CollectionWithEvents raises
 * its events. The sorting test makes three bookmarks in a FirebirdCase whose titles run opposite
 * to every other value that can be sorted on, so each comparer's direction shows directly in the
 * resulting title order. The event test logs each handler call together with the collection's
 * Count at that moment, which shows whether an event fires before or after the change it reports.
 */
using System;
using System.Collections.Generic;
using Model.Data;
using Model.Data.Collections;
using Model.Data.Utils;
using Xunit;

namespace BackEnd.Tests.Core
{
    public class CoreTests
    {
        [Fact]
        public void BookmarksSortByTitle()
        {
            using (FirebirdCase firebird = new FirebirdCase())
            {
                // The descriptions (the second property) run against the titles.
                string[] titles = { "b", "c", "a" }, descriptions = { "2", "1", "3" };
                List<Bookmark> bookmarks = new List<Bookmark>();
                // Each index pairs a title with its description. For example, i = 0 gives title b
                // with 2, so sorting by description yields c (1), b (2), a (3), the reverse of
                // title order.
                for (int i = 0; i < titles.Length; i++)
                {
                    Bookmark bookmark = firebird.Factory.CreateBookmark(firebird.Node, null, titles[i]);
                    bookmark.Description = descriptions[i];
                    BookmarkProperty properties = firebird.Factory.CreateBookmarkProperty(bookmark);
                    // The chained assignment gives the file name and both timestamps the same
                    // string as the description.
                    properties.FileName = properties.AddedTimestamp = properties.EditedTimestamp = descriptions[i];
                    bookmark.Properties = properties;
                    bookmarks.Add(bookmark);
                }
                // Sorted by title, b, c, a becomes a, b, c.
                bookmarks.Sort(new BookmarkNameComparer());
                Assert.Equal(new[] { "a", "b", "c" }, bookmarks.ConvertAll(b => b.Title));
                Assert.Equal(IconType.Book, bookmarks[0].Icon);
                Assert.Equal("a", bookmarks[0].ToString());
                bookmarks.Sort(new BookmarkDescriptionComparer());
                Assert.Equal(new[] { "c", "b", "a" }, bookmarks.ConvertAll(b => b.Title));
                // The node name comparer reads the first property (the title); the others the description,
                // file name and the two timestamps, set alike. Sorted twice, a list stays sorted.
                foreach (IComparer<Bookmark> comparer in new IComparer<Bookmark>[] { new BookmarkDescriptionComparer(), new BookmarkSelectionComparer(), new BookmarkCreationTimeComparer(), new BookmarkLastEditedTimeComparer() })
                {
                    // Every pass re-sorts by title first, so each comparer has to reverse a, b, c
                    // by itself. If a pass started from the previous pass's c, b, a, a comparer
                    // that changed nothing would still pass.
                    bookmarks.Sort(new BookmarkNodeNameComparer());
                    Assert.Equal(new[] { "a", "b", "c" }, bookmarks.ConvertAll(b => b.Title));
                    bookmarks.Sort(comparer);
                    bookmarks.Sort(comparer);
                    Assert.Equal(new[] { "c", "b", "a" }, bookmarks.ConvertAll(b => b.Title));
                }
            }
        }

        [Fact]
        public void CollectionRaisesEventsAroundEachChange()
        {
            CollectionWithEvents<string> list = new CollectionWithEvents<string>();
            List<string> log = new List<string>();
            // An entry such as inserting 0x0 reads as index 0, value x, Count 0. So Inserting
            // fires before the item is stored, and Inserted fires after.
            list.Inserting += (i, v) => log.Add("inserting " + i + v + list.Count);
            list.Inserted += (i, v) => log.Add("inserted " + i + v + list.Count);
            list.Removing += (i, v) => log.Add("removing " + i + v + list.Count);
            list.Removed += (i, v) => log.Add("removed " + i + v + list.Count);
            list.Clearing += () => log.Add("clearing " + list.Count);
            list.Cleared += () => log.Add("cleared " + list.Count);

            list.Add("x");
            list.Add("y");
            Assert.True(list.Remove("x"));
            // Removing a missing item returns false and, as the expected log shows, raises no
            // Removing or Removed event.
            Assert.False(list.Remove("z"));
            list.Clear();
            Assert.Equal(new[] { "inserting 0x0", "inserted 0x1", "inserting 1y1", "inserted 1y2",
                "removing 0x2", "removed 0x1", "clearing 1", "cleared 0" }, log);

            // A handler that throws from Inserting stops the Add before the item is stored. The
            // exception reaches the caller, and the list, already emptied by Clear above, stays
            // empty.
            list.Inserting += (i, v) => { throw new InvalidOperationException(); };
            Assert.Throws<InvalidOperationException>(() => list.Add("w"));
            Assert.Empty(list);
        }
    }
}
