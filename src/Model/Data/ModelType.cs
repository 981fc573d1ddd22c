namespace Model.Data
{
	/// <summary>
	/// Kind of model object, fixed when the object is built.
	/// </summary>
	public enum ModelType
	{
		Undefined = 0,
		Cell = 1,
		Row = 2,
		SimpleGrid = 3,
		Binary = 4,
		Bookmark = 5
	}
}
