/*
 * Handles bookmarks for the old storage model. Bookmarks added here go into the base list and
 * raise the added event. When a model is set, enumeration loads bookmarks from the model the first
 * time it finds the list empty. Count, Commit and Rollback throw NotImplementedException; Delete
 * and Update throw NotSupportedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GALRALIX.DatabaseModel;

namespace Model.Data.Components.Old
{
    public class BookmarksComponent : Model.Data.Components.BookmarksComponent
    {
        protected Model.Data.Storage.Old.StorageModel model_;

        public BookmarksComponent(Model.Data.Storage.Old.StorageModel model)
        {
            model_ = model;
        }

        public override int Count
        {
            get 
            {
                throw new NotImplementedException();
            }
        }

        public override void Add(Data.Bookmark bookmark)
        {
            bookmarks_.Add(bookmark);
            OnBookmarkAdded(bookmark);
        }

        public override void Delete(Data.Bookmark bookmark)
        {
            throw new NotSupportedException();
        }

        public override Data.Bookmark Update(Data.Bookmark bookmark)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// With a model, enumeration goes through BookmarksEnumerator over bookmarks_; without one,
        /// the plain list enumerator is used and nothing is loaded.
        /// </summary>
        protected override IEnumerator<Data.Bookmark> GetCustomEnumerator()
        {
            if (model_ != null)
                return new BookmarksEnumerator(model_, ref bookmarks_);
            else
                return bookmarks_.GetEnumerator();
        }

        public override void Commit()
        {
            throw new NotImplementedException();
        }

        public override void Rollback()
        {
            throw new NotImplementedException();
        }

        public void SetModel(Model.Data.Storage.Old.StorageModel model)
        {
            model_ = model;
        }
    }

    public class BookmarksEnumerator : IEnumerator<Data.Bookmark>
    {
        private List<Data.Bookmark> list_;
        private Model.Data.Storage.Old.StorageModel model_;
        private int currentPosition_ = -1;

        public BookmarksEnumerator(Model.Data.Storage.Old.StorageModel model, ref List<Data.Bookmark> children)
        {
            model_ = model;
            list_ = children;
        }

        #region IEnumerator Members

        public Data.Bookmark Current
        {
            // Valid only after MoveNext has returned true; at position -1 or past the end, the
            // list indexer throws.
            get { return list_[currentPosition_];}
        }

        public void Dispose()
        {
        }

        object IEnumerator.Current
        {
            get { return Current; }
        }

        /// <summary>
        /// Each call advances first, then loads from the model whenever the list is still empty, so
        /// an empty model is queried on every call. For a list of two, the calls return true, true,
        /// then false.
        /// </summary>
        public bool MoveNext()
        {
            bool result = false;
            currentPosition_++;

            if (list_.Count == 0)
                Model.Data.Storage.Old.OldModelWrapper.GetBookmarks(model_, ref list_);
            if (list_.Count == 0)
                return false;

            if (currentPosition_ < list_.Count)
                result = true;

            return result;
        }

        public void Reset()
        {
            currentPosition_ = -1;
        }

        #endregion
    }
}
