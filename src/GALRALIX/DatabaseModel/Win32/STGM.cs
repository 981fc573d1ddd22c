namespace GALRALIX.DatabaseModel.Win32
{
	/// <summary>
	/// Access mode flags of OLE32 storages and streams.
	/// </summary>
	public enum STGM : uint
	{
		STGM_READWRITE = 0x00000002,
		STGM_SHARE_EXCLUSIVE = 0x00000010
	}
}
