using System;
using System.Runtime.InteropServices;

namespace Model.Data
{
	/// <summary>
	/// Id of the plugin that acquired an item; the values are the plugins' own ids.
	/// </summary>
	public enum PluginIdEnum
	{
	}

	/// <summary>
	/// Acquisition info as passed to and from native plugins.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	public struct InternalInfoContainer
	{
		public PluginIdEnum PluginId;
		/// <summary>
		/// Native buffer of Size bytes with the continuation info.
		/// </summary>
		public IntPtr ContAcqInfoPtr;
		[MarshalAs(UnmanagedType.LPWStr)]
		public string FeatureName;
		public int FullAcquired;
		public ulong BinarySize;
		public int Size;
	}
}
