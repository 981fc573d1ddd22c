using OldAttachment = GALRALIX.DatabaseModel.Database.Attachment;

namespace Model.Data.Old
{
	/// <summary>
	/// Attachment of the view of an old case: its file name and description.
	/// </summary>
	public class Attachment : Model.Data.Attachment
	{
		protected OldAttachment attachment_;

		protected Attachment(OldAttachment attachment)
		{
			attachment_ = attachment;
			fileName_ = attachment.FileName;
			description_ = attachment.Description;
		}

		public static Attachment FromData(OldAttachment attachment)
		{
			return new Attachment(attachment);
		}

		public override void Commit()
		{
			attachment_.Description = description_;
		}
	}
}
