namespace GALRALIX.DatabaseModel.Storage.Ole2.Linux
{
	using System;

	public class IStorageWrapper : IBaseStorageWrapper, IWrapper
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="GALRALIX.DatabaseModel.Storage.Ole2.Linux.IStorageWrapper"/> class.
		/// </summary>
		public IStorageWrapper()
		{

		}
		/// <summary>
		/// Initializes a new instance of the <see cref="GALRALIX.DatabaseModel.Storage.Ole2.Linux.IStorageWrapper"/> class.
		/// </summary>
		/// <param name="storage">
		/// A <see cref="IStorage"/>
		/// </param>
		public IStorageWrapper(IStorage storage)
		{
			this.storage = storage;
			// STATFLAG_NONAME asks for the statistics without the element name; the returned value
			// is not kept.
			storage.Stat(1/*STATFLAG_NONAME*/);
		}

		/// <summary>
		/// Метод открытия SSF хранилища.
		/// </summary>
		/// <param name="workPath">Путь открываемого SSF хранилища.</param>
		public void OpenStorage(string workPath)
		{
			IntPtr pointer;

			// Read-write with exclusive sharing, the same bits as CreateStorage minus the create
			// flag; a zero pointer means the file could not be opened.
			pointer = Import.Wrapper.OpenStorageFile(workPath, (0x00000000|0x00000010|0x00000002));

			if ( IntPtr.Zero == pointer )
				throw new Exception("DatabaseModel.Storage.NoAccess");

			storage = new Storage(pointer);
		}

		/// <summary>
		/// Метод создания SSF хранилища.
		/// </summary>
		/// <param name="workPath">Путь создаваемого SSF хранилища.</param>
		public void CreateStorage(string workPath)
		{
			IntPtr pointer;

			// STGM_CREATE | STGM_READWRITE | STGM_SHARE_EXCLUSIVE
			pointer = Import.Wrapper.CreateStorageFile(workPath, (0x00001000|0x00000002|0x00000010));

			if ( IntPtr.Zero == pointer )
				throw new Exception("DatabaseModel.Storage.NoAccess");

			storage = new Storage(pointer);
		}
	}
}
