namespace Model.Data
{
	/// <summary>
	/// Check state of an item. Stored as an integer in case files.
	/// </summary>
	public enum CheckState
	{
		Unchecked = 0,
		Checked = 1,
		Indeterminate = 2
	}
}
