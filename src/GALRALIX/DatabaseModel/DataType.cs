namespace GALRALIX.DatabaseModel
{
	/// <summary>
	/// Type of a value of the old case format; Common.Data.ConvertType gives the core model's type.
	/// </summary>
	public enum DataType
	{
		Text,
		RtfText,
		MailText,
		Number,
		DateTime,
		Image,
		Sound,
		Binary
	}
}
