/*
 * Lets .NET call an OLE32 storage directly through COM interop. The methods return void, so a
 * failing HRESULT comes back as a COMException. Streams come back as the framework's
 * ComTypes.IStream, and child storages come back as this interface.
 */
using System;
using System.Runtime.InteropServices;
using IStream = System.Runtime.InteropServices.ComTypes.IStream;

namespace GALRALIX.DatabaseModel.Storage.Ole2.Windows
{
	/// <summary>
	/// The OLE32 IStorage COM interface. The methods must stay in this order, the order of the
	/// vtable.
	/// </summary>
	[ComImport]
	[Guid("0000000B-0000-0000-C000-000000000046")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IStorage
	{
		void CreateStream([MarshalAs(UnmanagedType.LPWStr)] string pwcsName, uint grfMode, uint reserved1, uint reserved2, out IStream ppstm);
		/// <summary>
		/// reserved1 is a pointer slot and takes IntPtr.Zero; the other reserved arguments here and
		/// below take zero.
		/// </summary>
		void OpenStream([MarshalAs(UnmanagedType.LPWStr)] string pwcsName, IntPtr reserved1, uint grfMode, uint reserved2, out IStream ppstm);
		void CreateStorage([MarshalAs(UnmanagedType.LPWStr)] string pwcsName, uint grfMode, uint reserved1, uint reserved2, out IStorage ppstg);
		/// <summary>
		/// grfMode takes STGM flags such as STGM_READWRITE | STGM_SHARE_EXCLUSIVE, the pair
		/// FastFormat1_2_1.GetNode passes for child storages.
		/// </summary>
		void OpenStorage([MarshalAs(UnmanagedType.LPWStr)] string pwcsName, IStorage pstgPriority, uint grfMode, IntPtr snbExclude, uint reserved, out IStorage ppstg);
		void CopyTo(uint ciidExclude, IntPtr rgiidExclude, IntPtr snbExclude, IStorage pstgDest);
		void MoveElementTo([MarshalAs(UnmanagedType.LPWStr)] string pwcsName, IStorage pstgDest, [MarshalAs(UnmanagedType.LPWStr)] string pwcsNewName, uint grfFlags);
		void Commit(uint grfCommitFlags);
		void Revert();
		/// <summary>
		/// The enumerator is this namespace's IEnumSTATSTG, whose Next returns S_FALSE at the end.
		/// </summary>
		void EnumElements(uint reserved1, IntPtr reserved2, uint reserved3, out IEnumSTATSTG ppenum);
		void DestroyElement([MarshalAs(UnmanagedType.LPWStr)] string pwcsName);
		void RenameElement([MarshalAs(UnmanagedType.LPWStr)] string pwcsOldName, [MarshalAs(UnmanagedType.LPWStr)] string pwcsNewName);
		void SetElementTimes([MarshalAs(UnmanagedType.LPWStr)] string pwcsName, IntPtr pctime, IntPtr patime, IntPtr pmtime);
		void SetClass(ref Guid clsid);
		void SetStateBits(uint grfStateBits, uint grfMask);
		void Stat(out STATSTG pstatstg, uint grfStatFlag);
	}
}
