/*
 * Keeps the attachments of a Firebird storage model in the inherited attachments_ list, marking
 * the model dirty and raising the base events when one is added, deleted or edited. Reading goes
 * through AttachmentsEnumerator whenever the model has a connection; it starts from the
 * component's list and loads attachments through FirebirdCaseWrapper when that list is empty.
 * Count and Commit both enumerate, so either can trigger that load. Only Delete calls
 * FirebirdCaseWrapper directly.
 */
using System;
using System.Collections.Generic;

using Model.Data;
using Model.Data.Firebird;
using Model.Data.Storage.Firebird;

namespace Model.Data.Components.Firebird
{
    /// <summary>
    /// Implementation for Firebird of attachments component
    /// </summary>
	public class AttachmentsComponent : Model.Data.Components.AttachmentsComponent
	{
		protected Model.Data.Storage.Firebird.StorageModel model_;
		
		public AttachmentsComponent(StorageModel model)
		{
			model_ = model;
		}
		
		public override Attachment Add(Attachment attachment)
		{
			attachments_.Add(attachment);
			model_.IsDirty = true;
			OnAttachmentAdded(attachment);
			return attachment;
		}

		public override void Delete(Attachment attachment)
		{
			// The database row goes first, then the list entry, so the event fires only after the
			// attachment is gone from both.
			FirebirdCaseWrapper.DeleteAttachment(model_, attachment as Model.Data.Firebird.Attachment);
			model_.IsDirty = true;
			attachments_.Remove(attachment);
			OnAttachmentDeleted(attachment);
		}

		/// <summary>
		/// The description change is written to the database by the next Save.
		/// </summary>
		public override Attachment Update(Attachment attachment, string description)
		{
			attachment.Description = description;
			model_.IsDirty = true;
			OnAttachmentEdited(attachment);
			return attachment;
		}
		
		protected override IEnumerator<Attachment> GetCustomEnumerator()
		{
			// Without a model or connection there is nothing to load, so only the in-memory items
			// are enumerated.
			if (model_ != null && model_.Connection != null)
				return new AttachmentsEnumerator(model_, ref attachments_);
			return attachments_.GetEnumerator();
		}
			
		public override int Count
		{
			get
			{
				// The count is the number of items the enumerator yields, so it may run a database
				// load first.
				int count = 0;
				foreach (Attachment attachment in this)
				{
					count++;
				}
				return count;
			}
		}
		
		public override void Commit()
		{
			foreach (Attachment attachment in this)
			{
				attachment.Commit();
			}
		}
		
		public override void Rollback()
		{
			throw new NotImplementedException();
		}
		
		/// <summary>
		/// Enumerators already created keep the model they were given.
		/// </summary>
		public void SetModel(StorageModel model)
		{
			model_ = model;
		}
	}
	
	public class AttachmentsEnumerator : IEnumerator<Attachment>
	{
		private List<Attachment> list_;
		private StorageModel model_;
		private int currentPosition_ = -1;
	
		public AttachmentsEnumerator(StorageModel model, ref List<Attachment> children)
		{
			model_ = model;
			list_ = children;
		}
		
		public Attachment Current
		{
			get { return list_[currentPosition_]; }
		}
		
		public void Dispose() {}
		
		object System.Collections.IEnumerator.Current
		{
			get { return this.Current; }
		}
		
		/// <summary>
		/// The position moves before the check, so the first call tests index 0. Loading is retried
		/// on every call while the list is empty. For example, with two stored items, calls return
		/// true, true, false.
		/// </summary>
		public bool MoveNext()
		{
			bool res = false;
			currentPosition_++;
			if (list_.Count == 0)
			{
				FirebirdCaseWrapper.GetAttachments(model_, ref list_);
			}
			if (currentPosition_ < list_.Count) res = true;
			return res;
		}
		
		public void Reset()
		{
			// Loaded items stay in the list, so enumerating again does not reload them.
			currentPosition_ = -1;
		}
	}	
}
