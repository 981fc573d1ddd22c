using System.Runtime.InteropServices;

namespace GALRALIX.DatabaseModel.Storage
{
	/// <summary>
	/// Enumerator of the elements of an IStorage; Next gives pceltFetched 0 after the last one.
	/// </summary>
	public interface IEnumSTATSTG
	{
		int Next(int celt, out STATSTG rgVar, out int pceltFetched);
		int Skip(int celt);
		int Reset();
		int Clone(out IEnumSTATSTG retEnum);
		void Close();
	}
}
