using System;
using System.Runtime.InteropServices;

namespace GALRALIX.DatabaseModel.Storage.Ole2.Linux
{
	/// <summary>
	/// The storage-neutral enumerator over the one enumeration storage.dll keeps.
	/// </summary>
	public class EnumSTATSTG : GALRALIX.DatabaseModel.Storage.IEnumSTATSTG
	{
		public int Next(int celt, out STATSTG rgVar, out int pceltFetched)
		{
			return Import.EnumSTATSTG.Next(celt, out rgVar, out pceltFetched);
		}

		public int Skip(int celt)
		{
			STATSTG stat;
			int fetched;
			for (int i = 0; i < celt; i++)
				Next(1, out stat, out fetched);
			return 0;
		}

		public int Reset()
		{
			return Import.EnumSTATSTG.Reset();
		}

		/// <summary>
		/// storage.dll holds a single enumeration, so there is nothing to clone.
		/// </summary>
		public int Clone(out GALRALIX.DatabaseModel.Storage.IEnumSTATSTG retEnum)
		{
			throw new NotSupportedException();
		}

		public void Close()
		{
			Import.EnumSTATSTG.Close();
		}
	}
}
