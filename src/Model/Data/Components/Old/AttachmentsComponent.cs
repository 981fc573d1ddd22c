/*
 * Attachment component for the old storage. Adding appends to the inherited list and raises the
 * added event, while delete, update, commit and rollback throw NotSupportedException. Enumeration
 * goes through AttachmentsEnumerator when a model is set, otherwise over the plain list.
 */
using System;
using System.Collections.Generic;

using Model.Data.Storage.Old;

namespace Model.Data.Components.Old
{
    public class AttachmentsComponent : Model.Data.Components.AttachmentsComponent
    {
        protected StorageModel model_;

        public AttachmentsComponent(StorageModel model)
        {
            this.model_ = model;
        }

        public override Attachment Add(Attachment attachment)
        {
            attachments_.Add(attachment);
            base.OnAttachmentAdded(attachment);

            return attachment;
        }

        public override void Delete(Attachment attachment)
        {
            throw new NotSupportedException();
        }

        public override Attachment Update(Attachment attachment, string description)
        {
            throw new NotSupportedException();
        }

        protected override IEnumerator<Attachment> GetCustomEnumerator()
        {
            if (model_ != null)
            {
                // The enumerator receives the same list object so it can load attachments into it
                // when empty. The ref only matters during construction, so later reassignments
                // inside the enumerator do not change attachments_.
                return new AttachmentsEnumerator(model_, ref attachments_);
            }
            else
            {
                return attachments_.GetEnumerator();
            }
        }

        public override void Commit()
        {
            throw new NotSupportedException();
        }

        public override void Rollback()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Passing null makes enumeration fall back to the in-memory list.
        /// </summary>
        public void SetModel(StorageModel model)
        {
            this.model_ = model;
        }
    }
}
