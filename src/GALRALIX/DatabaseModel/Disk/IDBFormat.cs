namespace GALRALIX.DatabaseModel.Disk
{
	/// <summary>
	/// A file format of the case, as GALRALIX.DatabaseModel.Model drives it.
	/// </summary>
	public interface IDBFormat
	{
		bool VersionControl(string name);
		void DeleteFiles(string name);
		void New(string name);
		void Open(string name);
		void Save(string name);
		void SaveAs(string oldName, string newName);
		void Close();
		void Cleanup(string name);
		void UnSaveObsolete(string name);
		void Rollback();
	}
}
