namespace GALRALIX.DatabaseModel.Storage
{
	/// <summary>
	/// Kind of an element of a storage.
	/// </summary>
	public enum FileType
	{
		Stream,
		Storage
	}
}
