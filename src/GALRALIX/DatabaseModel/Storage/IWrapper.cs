using System.IO;

namespace GALRALIX.DatabaseModel.Storage
{
	/// <summary>
	/// A compound file, or one storage inside it, with the list of its elements and access to its
	/// streams.
	/// </summary>
	public interface IWrapper
	{
		void CreateStorage(string path);
		void OpenStorage(string path);
		void CloseStorage();

		IStorage Storage { get; }
		FileObjectsCollection FileObjectsCollection { get; }
		void EnumIStorageObject();

		Stream GetReadStream(string name);
		Stream GetWriteStream(string name);
		void SaveToStream(string name, byte[] data);
		void Delete(string name);
	}
}
