using System;
using System.Runtime.InteropServices;

using Model.Data;
using Model.Data.Storage;

namespace GALRALIX.PluginManager
{
	/// <summary>
	/// Wraps a tree item that holds other wrapped items: the parent container of INodeWrapper
	/// </summary>
	public class FolderWrapper : INodeWrapper
	{
		public FolderWrapper(IStorageModel model, TreeItem treeNode, FolderWrapper parent)
			: base(model, treeNode, parent)
		{
		}

		/// <summary>
		/// Callbacks of this folder, as a plugin gets them from GetParent
		/// </summary>
		public FolderCallbacks Callbacks
		{
			get
			{
				FolderCallbacks callbacks = new FolderCallbacks();
				callbacks.NodeCallbacks = callbacks_;
				return callbacks;
			}
		}
	}

	/// <summary>
	/// Callbacks of a folder, handed to native plugins by reference
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public class FolderCallbacks
	{
		public INodeCallbacks NodeCallbacks;
	}
}
