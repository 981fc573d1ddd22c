using System;
using System.Runtime.InteropServices;

namespace GALRALIX.PluginManager
{
	/// <summary>
	/// Kind of plugin the native loader reports
	/// </summary>
	public enum PluginType
	{
		PLUGIN_ACQUISITION,
		PLUGIN_IMPORT,
		SimCloner
	}

	/// <summary>
	/// Plugin info passed by value to Loader.PluginFoundEventHandler
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct PluginInfo
	{
		/// <summary>Kind of plugin</summary>
		public PluginType Type;

		/// <summary>Nonzero when the loader loaded the plugin</summary>
		public int Loaded;
	}
}
