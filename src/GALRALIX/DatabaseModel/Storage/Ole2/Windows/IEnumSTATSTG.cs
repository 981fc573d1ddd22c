using System.Runtime.InteropServices;

namespace GALRALIX.DatabaseModel.Storage.Ole2.Windows
{
	/// <summary>
	/// The OLE32 IEnumSTATSTG COM interface, in vtable order; the results are HRESULTs (S_FALSE, 1,
	/// at the end).
	/// </summary>
	[ComImport]
	[Guid("0000000D-0000-0000-C000-000000000046")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IEnumSTATSTG
	{
		[PreserveSig]
		int Next(int celt, out STATSTG rgVar, out int pceltFetched);
		[PreserveSig]
		int Skip(int celt);
		[PreserveSig]
		int Reset();
		[PreserveSig]
		int Clone(out IEnumSTATSTG ppenum);
	}
}
