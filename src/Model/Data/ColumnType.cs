namespace Model.Data
{
	/// <summary>
	/// Type of a table column. Stored as an integer in case files.
	/// </summary>
	public enum ColumnType
	{
		Column = 0,
		Number = 1,
		Date = 2,
		Image = 3
	}
}
