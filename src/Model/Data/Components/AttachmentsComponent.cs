/*
 * Abstract base for the collection of a case's attachments. Subclasses implement the changes and
 * the enumeration, and after each change call the matching protected On method to raise its event.
 * Enumerating the component goes through GetCustomEnumerator, so a subclass may load attachments
 * lazily.
 */
using System.Collections;
using System.Collections.Generic;

namespace Model.Data.Components
{
	/// <summary>
	/// The case's attachments. Changes raise the matching event.
	/// </summary>
	public abstract class AttachmentsComponent : IComponent, IEnumerable<Attachment>
	{
		#region Events
		public delegate void AttachmentEventHandler(Attachment attachment);
		public event AttachmentEventHandler AttachmentAdded;
		public event AttachmentEventHandler AttachmentDeleted;
		public event AttachmentEventHandler AttachmentEdited;
		#endregion

		#region Fields
		protected List<Attachment> attachments_ = new List<Attachment>();
		#endregion

		#region Abstract Methods
		public abstract Attachment Add(Attachment attachment);
		public abstract void Delete(Attachment attachment);
		public abstract Attachment Update(Attachment attachment, string description);
		protected abstract IEnumerator<Attachment> GetCustomEnumerator();
		#endregion

		/// <summary>
		/// Number of attachments loaded so far.
		/// </summary>
		public virtual int Count
		{
			get { return attachments_.Count; }
		}

		#region Internals
		/// <summary>
		/// An event with no subscribers is null, so the check avoids a NullReferenceException.
		/// </summary>
		protected void OnAttachmentAdded(Attachment attachment)
		{
			if (AttachmentAdded != null)
				AttachmentAdded(attachment);
		}

		protected void OnAttachmentDeleted(Attachment attachment)
		{
			if (AttachmentDeleted != null)
				AttachmentDeleted(attachment);
		}

		protected void OnAttachmentEdited(Attachment attachment)
		{
			if (AttachmentEdited != null)
				AttachmentEdited(attachment);
		}
		#endregion

		#region IEnumerable<Attachment> Members
		/// <summary>
		/// Both interface enumerators forward to GetCustomEnumerator, so foreach over the component
		/// follows the subclass's loading and order.
		/// </summary>
		IEnumerator<Attachment> IEnumerable<Attachment>.GetEnumerator()
		{
			return (GetCustomEnumerator());
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return (GetCustomEnumerator());
		}
		#endregion
	}
}
