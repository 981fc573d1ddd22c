namespace GALRALIX.DatabaseModel.Disk
{
	/// <summary>
	/// Marks the format that new cases are written in (Model.Format).
	/// </summary>
	public interface ICurrentFormat
	{
	}
}
