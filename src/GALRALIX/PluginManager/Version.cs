using System;
using System.Runtime.InteropServices;

namespace GALRALIX.PluginManager
{
	/// <summary>
	/// Host version as InitializeLoader takes it by value
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct Version
	{
		public int Major;
		public int Minor;
		public int Build;
		public int Revision;

		public Version(System.Version version)
		{
			Major = version.Major;
			Minor = version.Minor;
			Build = version.Build;
			Revision = version.Revision;
		}
	}
}
