namespace Model.Data
{
	/// <summary>
	/// A file attached to the case, with its description and properties.
	/// </summary>
	public abstract class Attachment
	{
		#region Fields
		protected int id_ = -1;
		protected string fileName_ = string.Empty;
		protected string description_ = string.Empty;
		protected AttachmentProperty properties_ = null;
		#endregion

		#region Properties
		public int ID
		{
			get { return id_; }
		}

		public string FileName
		{
			get { return fileName_; }
		}

		public string Description
		{
			get { return description_; }
			set { description_ = value; }
		}

		public string CreationTime
		{
			get { return properties_.CreationTime; }
		}

		public Properties Properties
		{
			get { return properties_; }
		}
		#endregion

		/// <summary>
		/// Stores the changed description.
		/// </summary>
		public abstract void Commit();
	}
}
