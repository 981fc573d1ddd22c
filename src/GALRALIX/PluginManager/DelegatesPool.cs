using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace GALRALIX.PluginManager
{
	/// <summary>
	/// Keeps the delegates handed to native code alive as long as the pool
	/// </summary>
	public class DelegatesPool
	{
		private List<Delegate> delegates_ = new List<Delegate>();

		/// <summary>
		/// Adds a delegate to the pool
		/// </summary>
		/// <returns>Function pointer native code calls the delegate through</returns>
		public IntPtr AddDelegate(Delegate callback)
		{
			delegates_.Add(callback);
			return Marshal.GetFunctionPointerForDelegate(callback);
		}
	}
}
