namespace Model.Data
{
	/// <summary>
	/// Icon of a tree node. Stored as an integer in case files and passed by reference to plugins,
	/// so every member keeps its fixed value. Undefined (-1) marks an icon not set yet.
	/// </summary>
	public enum IconType
	{
		Undefined = -1,
		NoIcon = 0,
		Unknown = 1,
		Folder = 2,
		DeleteFolder = 3,
		Locked = 4,
		Book = 5,
		Table = 6,
		Binary = 7,
		LongImage = 8,
		HiddenBinary = 9,
		RemoteBinary = 10,
		SingleValue = 11,
		ICONTYPE_GRIDVALUE = 12,
		ICONTYPE_GRIDATTRIBUTE = 13
	}
}
