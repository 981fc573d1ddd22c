/*
 * Enumerates attachments by index over a list it shares with the owning component. When the list
 * is empty, it loads attachments lazily through OldModelWrapper during MoveNext.
 */
using System.Collections.Generic;
using System.Collections;

using Model.Data.Storage.Old;

namespace Model.Data.Components.Old
{
    /// <summary>
    /// Steps over the given list by index, filling it from the case's view while it is empty.
    /// </summary>
    public class AttachmentsEnumerator : IEnumerator<Attachment>
    {
        private List<Attachment> list_;
        private StorageModel model_;
        private int currentPosition_ = -1;

        public AttachmentsEnumerator(StorageModel model, ref List<Attachment> children)
        {
            this.model_ = model;
            this.list_ = children;
        }

        #region IEnumerator<Attachment> Members

        public Attachment Current
        {
            get
            {
                // Valid only after MoveNext returned true; at position -1 or past the end, the
                // list indexer throws ArgumentOutOfRangeException.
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

        object IEnumerator.Current
        {
            get
            {
                return Current;
            }
        }

        public bool MoveNext()
        {
            bool result = false;

            // The position advances before the checks, so once past the last item, further calls
            // keep moving beyond Count and keep returning false until Reset sets it back to -1.
            currentPosition_++;

            if (list_.Count == 0)
            {
                // This load is attempted on every call while the list stays empty, so an empty
                // source is queried each time.
                OldModelWrapper.GetAttachments(ref list_);
            }
            if (list_.Count == 0)
            {
                return false;
            }

            if (currentPosition_ < list_.Count)
            {
                result = true;
            }

            return result;
        }

        public void Reset()
        {
            currentPosition_ = -1;
        }

        #endregion
    }
}
