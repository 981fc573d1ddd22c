/*
 * Native entry points in storage.dll for reading, closing and querying a stream handle. The public
 * Stat overload fills a marshallable Stat structure through the private import and returns its
 * STATSTG.
 */
using System;
using System.Runtime.InteropServices;
using GALRALIX.DatabaseModel.Storage.Ole2.Linux.Import.Marshallable;

namespace GALRALIX.DatabaseModel.Storage.Ole2.Linux.Import
{
	public class Stream
	{
		/// <summary>
		/// The native call writes the number of bytes read through pcbRead, and pv must hold at
		/// least cb bytes.
		/// </summary>
		[DllImport("storage.dll", EntryPoint="Read", CallingConvention=CallingConvention.StdCall)]
		public static extern void Read(
			IntPtr streamPtr,
			byte[] pv,
			int cb,
			IntPtr pcbRead);

		[DllImport("storage.dll", EntryPoint="CloseStream", CallingConvention=CallingConvention.StdCall)]
		public static extern void Close(IntPtr streamPtr);

		[DllImport("storage.dll", EntryPoint="Stat", CallingConvention=CallingConvention.StdCall)]
		private static extern void Stat(IntPtr stream, 
			ref Marshallable.Stat stat,
			int grfStatFlag);

		/// <summary>
		/// A fresh Stat is passed by ref so the native side can fill it, then its STATSTG part is
		/// copied to the out parameter.
		/// </summary>
		public static void Stat(IntPtr stream, out STATSTG pstatstg, int grfStatFlag)
		{
			Marshallable.Stat stat = new GALRALIX.DatabaseModel.Storage.Ole2.Linux.Import.Marshallable.Stat();
			GALRALIX.DatabaseModel.Storage.Ole2.Linux.Import.Stream.Stat(stream, ref stat, grfStatFlag);
			pstatstg = stat.STATSTG;
		}
	}
}
