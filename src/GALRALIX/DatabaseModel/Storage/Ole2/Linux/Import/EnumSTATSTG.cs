/*
 * Exposes the storage.dll element enumerator as static calls. Next marshals one native Stat record
 * and hands back its STATSTG, while Reset and Close pass straight through to the native entry
 * points.
 */
using System.Runtime.InteropServices;

namespace GALRALIX.DatabaseModel.Storage.Ole2.Linux.Import
{
	public class EnumSTATSTG
	{
		#region Win32 & OLE2 Interfaces

		[DllImport("storage.dll", EntryPoint="Next", CallingConvention=CallingConvention.StdCall)]
		private static extern int Next( int celt,
										ref GALRALIX.DatabaseModel.Storage.Ole2.Linux.Import.Marshallable.Stat stat,
										out int pceltFetched );
		[DllImport("storage.dll", EntryPoint="Reset", CallingConvention=CallingConvention.StdCall)]
		public static extern int Reset();

		[DllImport("storage.dll", EntryPoint="CloseStats", CallingConvention=CallingConvention.StdCall)]
		public static extern void Close();

		#endregion

		#region C# Interfaces

		public static int Next( int celt, out STATSTG rgVar, out int pceltFetched )
		{
			// A fresh Stat is passed by reference so the native Next has a single record to fill,
			// whatever celt says.
			GALRALIX.DatabaseModel.Storage.Ole2.Linux.Import.Marshallable.Stat stat = new GALRALIX.DatabaseModel.Storage.Ole2.Linux.Import.Marshallable.Stat();
			Next( celt, ref stat, out pceltFetched );
			// Only the STATSTG part of the marshalled record is returned to the caller.
			rgVar = stat.STATSTG;
			
			return 1;
		}

		#endregion
	}
}
