/*
 * Enumerates a header's columns from a list shared with the caller and asks the header to fetch
 * more once the position passes the end of the loaded list. MoveNext decides success from
 * header_.SubItemsCount, not from the list's length.
 */
using System;
using System.Collections.Generic;

namespace Model.Data.Old
{
    public class HeaderEnumerator : IEnumerator<Model.Data.Column>
    {
        List<Model.Data.Column> list_;
        int tableID_;
        Header header_;
        int currentPosition_ = -1;
        public HeaderEnumerator( Header header ,int tableID, ref List<Model.Data.Column> columns )
        {
            tableID_ = tableID;
            // list_ is the caller's list object itself, not a copy.
            list_ = columns;
            header_ = header;
        }

        #region IEnumerator<Column> Members

        public Model.Data.Column Current
        {
            get 
            {
                // Reads the shared list at the current position, so it relies on that position
                // having been loaded.
                return list_[currentPosition_];
            }
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
        }

        #endregion

        #region IEnumerator Members

        object System.Collections.IEnumerator.Current
        {
            get { return Current; }
        }

        /// <summary>
        /// The result is decided before any fetch. For example, with SubItemsCount 5 and 3 columns
        /// loaded, the fourth call moves to position 3, returns true and calls FetchMore; the model
        /// that FetchMore returns is not used here.
        /// </summary>
        public bool MoveNext()
        {
            bool result = false;
            currentPosition_++;
            if( currentPosition_ < header_.SubItemsCount )
                result = true;
            if( currentPosition_ >= list_.Count && header_.CanFetchMore() )
            {
                AbstractItemModel model = null;
                header_.FetchMore( out model );
            }
            return result;
        }

        public void Reset()
        {
            // Only the position goes back to before the first column; columns already fetched stay
            // in the list.
            currentPosition_ = -1;
        }

        #endregion
    }
}
