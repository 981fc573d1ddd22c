/*
 * Declares the storage.dll entry points for storage handles, using stdcall. Each call takes a raw
 * storage pointer from an earlier open or create. OpenStream and OpenStorage return new native
 * handles that need their own close.
 */
using System;
using System.Runtime.InteropServices;

namespace GALRALIX.DatabaseModel.Storage.Ole2.Linux.Import
{
	/// <summary>
	/// Storage entry points of storage.dll, called with raw storage pointers.
	/// </summary>
	public class Storage
	{
		[DllImport("storage.dll", EntryPoint="OpenStream", CallingConvention=CallingConvention.StdCall)]
		public static extern IntPtr OpenStream(IntPtr storage, string name, uint grfMode);

		[DllImport("storage.dll", EntryPoint="OpenStorage", CallingConvention=CallingConvention.StdCall)]
		public static extern IntPtr OpenStorage(IntPtr storage, string name, uint grfMode);

		/// <summary>
		/// Returns nothing; it starts the single enumeration that Import.EnumSTATSTG then walks.
		/// </summary>
		[DllImport("storage.dll", EntryPoint="EnumElements", CallingConvention=CallingConvention.StdCall)]
		public static extern void EnumElements(IntPtr storage);

		/// <summary>
		/// Bound to the native CloseStorage entry point under the name Close.
		/// </summary>
		[DllImport("storage.dll", EntryPoint="CloseStorage", CallingConvention=CallingConvention.StdCall)]
		public static extern void Close(IntPtr storage);
	}
}
