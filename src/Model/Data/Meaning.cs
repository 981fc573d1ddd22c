namespace Model.Data
{
	/// <summary>
	/// What a tree node stands for. Stored as an integer in case files, so every member keeps its
	/// fixed value. Tables and binaries are created under one name and read back under another,
	/// so those names share a value.
	/// </summary>
	public enum Meaning
	{
		Undefined = 0,
		Unknown = 1,
		Folder = 2,
		Table = 3,
		Grid = Table,
		MeaningTable = Table,
		Studies = Table,
		Binary = 4,
		MeaningBinary = Binary,
		AcquiredObject = Binary,
		Economic = Binary,
		BinaryData = Binary,
		ProcessedInformation = 6,
		SeizedObject = 7,
		ObjectLink = 8,
		Bookmark = 9,
		ItemPlace = 10,
		Property = 11,
		DataList = 12,
		INDIVIDUALLY = 13
	}
}
