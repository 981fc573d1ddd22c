/*
 * Holds acquisition details for a plugin-produced item, backed by an InternalInfoContainer. One
 * constructor sets defaults for a plugin id; the other takes a container and copies Size bytes
 * from its ContAcqInfoPtr into a managed array.
 */
using System;
using System.Runtime.InteropServices;

namespace Model.Data
{
	public class InternalInfo
	{
		private byte[] contAcqInfo_;

		InternalInfoContainer container_;

		/// <summary>
		/// Defaults are FullAcquired 1, BinarySize 1 and Size 0, and ContAcqInfo stays null until
		/// it is assigned.
		/// </summary>
		public InternalInfo(PluginIdEnum pluginId)
		{
			container_.PluginId = pluginId;
			container_.ContAcqInfoPtr = IntPtr.Zero;
			container_.FeatureName = string.Empty; /* fill only for binary, For columns will be empty*/
			container_.FullAcquired = 1;
			container_.BinarySize = 1;
			container_.Size = 0;
		}
		public InternalInfo(InternalInfoContainer cont)
		{
			this.container_ = cont;
			this.contAcqInfo_ = new byte[cont.Size];
			// Convert.ToInt32 throws OverflowException if Size is above int.MaxValue.
			Marshal.Copy(cont.ContAcqInfoPtr, this.contAcqInfo_, 0, System.Convert.ToInt32(cont.Size));
		}

		public bool FullAcquired
		{
			// Any nonzero stored value reads as true, and the setter stores 1 or 0.
			get { return System.Convert.ToBoolean(container_.FullAcquired); }
			set { container_.FullAcquired = System.Convert.ToInt32(value); }
		}
		public byte[] ContAcqInfo
		{
			get { return contAcqInfo_; }
			set { contAcqInfo_ = value; }
		}
		public string FeatureName
		{
			get { return container_.FeatureName; }
			set { container_.FeatureName = value; }
		}
		public PluginIdEnum PluginId
		{
			get { return container_.PluginId; }
			set { container_.PluginId = value; }
		}
		public UInt64 BinarySize
		{
			get { return container_.BinarySize; }
			set { container_.BinarySize = value; }
		}
	}
}
