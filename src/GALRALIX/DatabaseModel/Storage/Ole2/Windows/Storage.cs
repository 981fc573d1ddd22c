/*
 * Adapts an OLE32 COM storage to the platform-neutral IStorage. Each method forwards to the COM
 * object, with zero or null in the reserved and optional arguments. Returned COM streams, storages
 * and enumerators are wrapped in this namespace's Stream, Storage and EnumSTATSTG types. Callers
 * therefore get .NET streams and neutral storages, and each wrapper needs its own Close.
 */
using System;
using System.Runtime.InteropServices;
using IStream = System.Runtime.InteropServices.ComTypes.IStream;

namespace GALRALIX.DatabaseModel.Storage.Ole2.Windows
{
	/// <summary>
	/// Gives an OLE32 IStorage the platform-neutral IStorage form.
	/// </summary>
	public class Storage : GALRALIX.DatabaseModel.Storage.IStorage
	{
		private IStorage storage;

		public Storage(IStorage storage)
		{
			this.storage = storage;
		}

		public System.IO.Stream CreateStream(string name, uint grfMode)
		{
			IStream stream;
			// Both reserved arguments are zero, as OLE32 requires.
			storage.CreateStream(name, grfMode, 0, 0, out stream);
			return new Stream(stream);
		}

		public System.IO.Stream OpenStream(string name, uint grfMode)
		{
			IStream stream;
			// The reserved pointer is IntPtr.Zero and the reserved count is 0.
			storage.OpenStream(name, IntPtr.Zero, grfMode, 0, out stream);
			return new Stream(stream);
		}

		public GALRALIX.DatabaseModel.Storage.IStorage CreateStorage(string name, uint grfMode)
		{
			IStorage newStorage;
			storage.CreateStorage(name, grfMode, 0, 0, out newStorage);
			return new Storage(newStorage);
		}

		public GALRALIX.DatabaseModel.Storage.IStorage OpenStorage(string name, uint grfMode)
		{
			IStorage newStorage;
			// No priority storage, no exclusion list, and the reserved argument is 0.
			storage.OpenStorage(name, null, grfMode, IntPtr.Zero, 0, out newStorage);
			return new Storage(newStorage);
		}

		public void DestroyElement(string name)
		{
			storage.DestroyElement(name);
		}

		public GALRALIX.DatabaseModel.Storage.IEnumSTATSTG EnumElements()
		{
			IEnumSTATSTG statEnum;
			// Reserved arguments are zero; the COM enumerator is wrapped in the neutral form.
			storage.EnumElements(0, IntPtr.Zero, 0, out statEnum);
			return new EnumSTATSTG(statEnum);
		}

		public STATSTG Stat(uint grfStatFlag)
		{
			STATSTG statstg;
			// grfStatFlag is passed through; 1 leaves the name out of the result.
			storage.Stat(out statstg, grfStatFlag);
			return statstg;
		}

		/// <summary>
		/// Frees the COM object; in direct mode the file is written when its root storage goes.
		/// </summary>
		public void Close()
		{
			Marshal.ReleaseComObject(storage);
		}
	}
}
