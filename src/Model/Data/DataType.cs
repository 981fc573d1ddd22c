namespace Model.Data
{
	/// <summary>
	/// Type of the data a node or cell holds. Stored as an integer in case files, so every member
	/// keeps its fixed value. Names that other parts use for the same type share its value.
	/// </summary>
	public enum DataType
	{
		Undefined = 0,
		NULL = Undefined,
		Common = Undefined,
		/// <summary>
		/// UTF-16 with a trailing null.
		/// </summary>
		Text = 1,
		String = Text,
		CString = Text,
		ASCIIC = Text,
		MailText = 2,
		RtfText = 3,
		/// <summary>
		/// 4 bytes.
		/// </summary>
		Integer = 4,
		Int = Integer,
		INTEGER = Integer,
		Number = Integer,
		/// <summary>
		/// 8 bytes.
		/// </summary>
		Integer64 = 5,
		Int64 = Integer64,
		Double = 6,
		/// <summary>
		/// The marshalled DateTimeContainer.
		/// </summary>
		DateTime = 8,
		Date = DateTime,
		Time = 7,
		Image = 9,
		Binary = 10,
		Sound = 11,
		Grid = 12,
		Table = Grid,
		kTable = Grid,
		BinaryData = 13,
		kSHA = 14,
		kjSHA = 15,
		kNumber = 16,
		kNumberDouble = 17,
		kString = 18,
		kUnicodeString = 19,
		kAnsiString = 20,
		kTimestamp = 21
	}
}
