/*
 * Wraps an InternalInfoContainer describing acquired data and exposes its fields as properties.
 * The second constructor copies the container's unmanaged buffer into a managed byte array, so the
 * array no longer depends on the pointer afterwards.
 */
using System;
using System.Runtime.InteropServices;
using Model.Data;

namespace GALRALIX.DatabaseModel.Database
{
    public class InternalInfo
    {
        private byte[] contAcqInfo_;
        private InternalInfoContainer container_;

        #region Ctor's
        /// <summary>
        /// The default state has a zero pointer, size 0 and FullAcquired 1, and leaves contAcqInfo_
        /// null.
        /// </summary>
        public InternalInfo()
        {
            container_.ContAcqInfoPtr = IntPtr.Zero;
            container_.FeatureName = string.Empty;
            container_.FullAcquired = 1;
            container_.PluginId = 0;
            container_.BinarySize = 1;
            container_.Size = 0;
        }

        public InternalInfo(InternalInfoContainer cont)
        {
            container_ = cont;
            contAcqInfo_ = new byte[cont.Size];
            // cont.ContAcqInfoPtr must point to at least cont.Size readable bytes; Marshal.Copy
            // reads exactly that many.
            Marshal.Copy(cont.ContAcqInfoPtr, contAcqInfo_, 0, cont.Size);
        }
        #endregion

        public bool FullAcquired
        {
            // Stored as an integer: any nonzero value reads as true, and true is written back as
            // 1.
            get { return Convert.ToBoolean(container_.FullAcquired); }
            set { container_.FullAcquired = Convert.ToInt32(value); }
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
		
		public UInt64	BinarySize
		{
			get { return container_.BinarySize; }
            set { container_.BinarySize = value; }
		}
    }
}
