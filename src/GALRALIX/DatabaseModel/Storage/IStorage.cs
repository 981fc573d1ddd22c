using System.Runtime.InteropServices;

namespace GALRALIX.DatabaseModel.Storage
{
	/// <summary>
	/// A storage of a compound file, the same on every platform; streams come back as .NET streams.
	/// </summary>
	public interface IStorage
	{
		System.IO.Stream CreateStream(string name, uint grfMode);
		System.IO.Stream OpenStream(string name, uint grfMode);
		IStorage CreateStorage(string name, uint grfMode);
		IStorage OpenStorage(string name, uint grfMode);
		void DestroyElement(string name);
		IEnumSTATSTG EnumElements();
		STATSTG Stat(uint grfStatFlag);
		void Close();
	}
}
