using System;
using System.Collections.Generic;

namespace Model.Data.Firebird
{
	/// <summary>
	/// The properties of an attachment stored in the case database: the full file name and the file
	/// size, each a name/value cell pair.
	/// </summary>
	public class AttachmentProperty : Model.Data.AttachmentProperty
	{
		#region Fields

		protected Storage.Firebird.StorageModel model_;
		protected int id_ = -1;
		protected string creationTime_ = string.Empty;

		#endregion // Fields

		#region Instance

		/// <summary>
		/// Builds the properties of an attachment that is already stored, and inserts them into the
		/// database.
		/// </summary>
		public AttachmentProperty(Storage.Firebird.StorageModel model, Attachment attachment)
			:
			base(attachment.ID)
		{
			model_ = model;
			fileNameName_ = model_.Factory.CreatePropertyCell("Full file name");
			fileName_ = model_.Factory.CreatePropertyCell(attachment.FullFileName);
			sizeName_ = model_.Factory.CreatePropertyCell("File size (bytes)");
			size_ = model_.Factory.CreatePropertyCell(attachment.Size.ToString());
			creationTime_ = DateTime.Now.ToString();
			id_ = Storage.Firebird.FirebirdCaseWrapper.AddAttachmentProperty(model_, attachment.ID, this);
		}

		/// <summary>
		/// Rebuilds stored properties from cells read from the database. Nothing is written back.
		/// </summary>
		protected AttachmentProperty(Storage.Firebird.StorageModel model, int id, int attachmentID,
			Data.PropertyCell fileNameName, Data.PropertyCell fileName, Data.PropertyCell sizeName, Data.PropertyCell size)
			:
			base(attachmentID)
		{
			model_ = model;
			id_ = id;
			fileNameName_ = fileNameName;
			fileName_ = fileName;
			sizeName_ = sizeName;
			size_ = size;
		}

		public static AttachmentProperty FromData(Storage.Firebird.StorageModel model, int id, int attachmentID,
			Data.PropertyCell fileNameName, Data.PropertyCell fileName, Data.PropertyCell sizeName, Data.PropertyCell size)
		{
			return new AttachmentProperty(model, id, attachmentID, fileNameName, fileName, sizeName, size);
		}

		#endregion // Instance

		#region AttachmentProperty Members

		public override string Size
		{
			get { return size_.ToString(); }
			set { throw new NotSupportedException(); }
		}

		public override string FileName
		{
			get { return fileName_.ToString(); }
			set { throw new NotSupportedException(); }
		}

		/// <summary>
		/// The time the file was attached; it is not stored, so it is empty for a loaded attachment.
		/// </summary>
		public override string CreationTime
		{
			get { return creationTime_; }
			set { creationTime_ = value; }
		}

		#endregion // AttachmentProperty Members

		#region Properties Members

		/// <summary>
		/// The full file name pair comes first, then the file size pair.
		/// </summary>
		public override List<KeyValuePair<Data.PropertyCell, Data.PropertyCell>> Load()
		{
			List<KeyValuePair<Data.PropertyCell, Data.PropertyCell>> properties = new List<KeyValuePair<Data.PropertyCell, Data.PropertyCell>>();
			properties.Add(new KeyValuePair<Data.PropertyCell, Data.PropertyCell>(fileNameName_, fileName_));
			properties.Add(new KeyValuePair<Data.PropertyCell, Data.PropertyCell>(sizeName_, size_));
			return properties;
		}

		protected override IEnumerator<KeyValuePair<Data.PropertyCell, Data.PropertyCell>> GetCustomEnumerator()
		{
			return Load().GetEnumerator();
		}

		/// <summary>
		/// The pairs of an attachment are fixed, so none can be added, changed or removed.
		/// </summary>
		public override void Add(Data.PropertyCell name, Data.PropertyCell value)
		{
			throw new NotSupportedException();
		}

		public override void Update(string name, string value)
		{
			throw new NotSupportedException();
		}

		public override void Update(List<KeyValuePair<string, string>> propertyList)
		{
			throw new NotSupportedException();
		}

		public override void Insert(string name, string value)
		{
			throw new NotSupportedException();
		}

		public override void Clear()
		{
			throw new NotSupportedException();
		}

		#endregion // Properties Members
	}
}
