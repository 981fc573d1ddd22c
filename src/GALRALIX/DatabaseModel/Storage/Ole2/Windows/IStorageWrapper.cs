/*
 * Opens or creates a compound file through OLE32. It then wraps the returned COM storage in this
 * namespace's Storage, which the inherited members use.
 */
using System;

namespace GALRALIX.DatabaseModel.Storage.Ole2.Windows
{
	/// <summary>
	/// Opens and creates compound files through OLE32.
	/// </summary>
	public class IStorageWrapper : IBaseStorageWrapper, IWrapper
	{
		public IStorageWrapper()
		{
		}

		public IStorageWrapper(GALRALIX.DatabaseModel.Storage.IStorage storage)
		{
			this.storage = storage;
		}

		public void OpenStorage(string workPath)
		{
			IStorage newStorage;

			// No priority storage, no exclusion list and reserved 0. Any nonzero HRESULT counts as
			// failure.
			uint result = Ole32.StgOpenStorage(workPath, null, (int)(Win32.STGM.STGM_READWRITE | Win32.STGM.STGM_SHARE_EXCLUSIVE), IntPtr.Zero, 0, out newStorage);

			// A failed open leaves the current storage field unchanged.
			if (result != 0)
				throw new GALRALIX.DatabaseModel.Storage.Exception("DatabaseModel.Storage.NoAccess");

			storage = new Storage(newStorage);
		}

		public void CreateStorage(string workPath)
		{
			IStorage newStorage;

			// STGM_CREATE | STGM_READWRITE | STGM_SHARE_EXCLUSIVE
			int result = Ole32.StgCreateDocfile(workPath, (0x00001000|0x00000002|0x00000010), 0, out newStorage);

			// Any nonzero HRESULT means the docfile was not created and no storage is kept.
			if (result != 0)
				throw new GALRALIX.DatabaseModel.Storage.Exception("DatabaseModel.Storage.NoAccess");

			storage = new Storage(newStorage);
		}
	}
}
