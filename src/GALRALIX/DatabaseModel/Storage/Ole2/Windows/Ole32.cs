/*
 * Imports the Ole32 calls that open an existing compound storage or create a new docfile, both
 * returning an IStorage. It also imports the shlwapi call that reports an IStream's size.
 */
using System;
using System.Runtime.InteropServices;
using IStream = System.Runtime.InteropServices.ComTypes.IStream;

namespace GALRALIX.DatabaseModel.Storage.Ole2.Windows
{
	public class Ole32
	{
		[DllImportAttribute("Ole32.dll", EntryPoint="StgOpenStorage")]
		public static extern uint StgOpenStorage(
			[MarshalAs(UnmanagedType.LPWStr)] string wcsName, 
			IStorage pstgPriority,
			int grfMode,
			IntPtr snbExclude,
			int reserved,
			out IStorage storage);

		[DllImportAttribute("Ole32.dll", EntryPoint="StgCreateDocfile")]
		public static extern int StgCreateDocfile(
			[MarshalAs(UnmanagedType.LPWStr)] string pwcsName, 
			int grfMode,
			int reserved,
			out IStorage storage);

		/// <summary>
		/// The size is written to the memory that the pointer refers to, and the int result is the
		/// call's status.
		/// </summary>
		[DllImport("shlwapi.dll", EntryPoint="IStream_Size")]
		public static extern int IStream_Size(IStream pstm, IntPtr size);
	}
}
