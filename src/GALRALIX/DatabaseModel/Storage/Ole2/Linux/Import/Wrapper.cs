/*
 * Declares the storage.dll entry points that open or create a storage file by name and mode and
 * return its native handle.
 */
using System;
using System.Runtime.InteropServices;

namespace GALRALIX.DatabaseModel.Storage.Ole2.Linux.Import
{
	public class Wrapper
	{
		[DllImport("storage.dll", EntryPoint="OpenStorageFile", CallingConvention=CallingConvention.StdCall)]
		public static extern IntPtr OpenStorageFile( string name, int grfMode );

		[DllImport("storage.dll", EntryPoint="CreateStorageFile", CallingConvention=CallingConvention.StdCall)]
		public static extern IntPtr CreateStorageFile( string name, int grfMode );
	}
}
