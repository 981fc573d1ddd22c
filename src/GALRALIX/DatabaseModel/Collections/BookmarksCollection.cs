using GALRALIX.DatabaseModel.Database;
using Model.Data.Collections;

namespace GALRALIX.DatabaseModel.Collections
{
    /// <summary>
    /// Strong typed collection of the bookmarks
    /// </summary>
    public class BookmarksCollection : CollectionWithEvents<Bookmark>
    {
    }
}
