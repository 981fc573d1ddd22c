namespace Model.Data.Components
{
	/// <summary>
	/// The components of a storage model. Subclasses create each one on first access.
	/// </summary>
	public abstract class Components
	{
		#region Fields
		protected AttachmentsComponent attachments_ = null;
		protected BookmarksComponent bookmarks_ = null;
		protected CaseInfoComponent caseInfo_ = null;
		protected SorterComponent sorter_ = null;
		#endregion

		public Components()
		{
		}

		#region Abstract Properties
		public abstract AttachmentsComponent Attachments { get; }
		public abstract BookmarksComponent Bookmarks { get; }
		public abstract CaseInfoComponent CaseInfo { get; }
		public abstract SorterComponent Sorter { get; }
		#endregion
	}
}
