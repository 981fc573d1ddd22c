using System;
using System.Runtime.InteropServices;

namespace GALRALIX.PluginManager
{
	/// <summary>
	/// Registration data, filled by the native loader (RegistrationLoader)
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct Registration
	{
		/// <summary>Build of the loader, filled by BuildInfoLoader</summary>
		public enum BuildEnum
		{
			Undefined
		}
	}
}
