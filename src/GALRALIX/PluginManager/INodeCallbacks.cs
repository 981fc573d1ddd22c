/*
 * Fixes the memory layout that native plugins share with the managed side: a sequential table of
 * twelve function pointers, one per node operation, and a pair of UTF-16 strings per property.
 * Every delegate is cdecl, takes the node's native This pointer first and returns an int. The
 * table is also reached through FolderCallbacks.NodeCallbacks, so a parent folder is seen with the
 * same layout.
 */
using System;
using System.Runtime.InteropServices;

using Model.Data;

namespace GALRALIX.PluginManager
{
	/// <summary>
	/// Table of a node's callbacks as native plugins call them. Each entry is a function pointer
	/// from DelegatesPool.AddDelegate; the delegate types give their signatures.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct INodeCallbacks
	{
		/// <summary>
		/// With cdecl the native caller pops the arguments, so the plugin side must declare these
		/// pointers cdecl too.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int GetNameEventHandler(IntPtr This, IntPtr callback, IntPtr handler);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int SetNameEventHandler(IntPtr This, [MarshalAs(UnmanagedType.LPWStr)] string name);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int GetTypeEventHandler(IntPtr This, ref IconType type);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int SetTypeEventHandler(IntPtr This, IconType type);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int GetPropertiesEventHandler(IntPtr This, IntPtr callback, IntPtr handler);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int SetPropertiesEventHandler(IntPtr This, IntPtr ptrToProperties, int size);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int UpdatePropertiesEventHandler(IntPtr This, IntPtr ptrToProperties, int size);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int GetInternalInfoEventHandler(IntPtr This, ref InternalInfoContainer info);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int SetInternalInfoEventHandler(IntPtr This, InternalInfoContainer info);

		/// <summary>
		/// The parent folder comes back through an out FolderCallbacks, the class that
		/// FolderWrapper.Callbacks builds.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int GetParentEventHandler(IntPtr This, out FolderCallbacks folderCallbacks);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int HasParentEventHandler(IntPtr This);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int DeleteCurrentItemEventHandler(IntPtr This);

		/// <summary>
		/// The field order is the native layout. Each slot sits one pointer further on, so
		/// GetParent, the tenth, is at 72 bytes on 64-bit and at 36 on 32-bit.
		/// </summary>
		public IntPtr GetName;
		public IntPtr SetName;
		public IntPtr GetNodeType;
		public IntPtr SetNodeType;
		public IntPtr GetProperties;
		public IntPtr SetProperties;
		public IntPtr UpdateProperties;
		public IntPtr GetInternalInfo;
		public IntPtr SetInternalInfo;
		public IntPtr GetParent;
		public IntPtr HasParent;
		public IntPtr DeleteCurrentItem;
	}

	/// <summary>
	/// A property as native plugins pass it: name and value
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct Property
	{
		[MarshalAs(UnmanagedType.LPWStr)]
		public string name;
		[MarshalAs(UnmanagedType.LPWStr)]
		public string value;
	}
}
