/*
 * Storage metadata whose body is a single Int32 version, defaulting to 1. Load replaces the
 * version with the stored value.
 */
using System;
using System.IO;
using GALRALIX.Utils;

namespace GALRALIX.DatabaseModel.Disk.LDOStorage
{
    public class StorageMD : MetaData
    {
        private int version_ = 1;

        public StorageMD()
        {
            // The body is one Int32, so Length is 4 and FullLength is 8.
            Length = 4;
        }

        protected override void LoadData(System.IO.Stream file)
        {
            BinaryReader reader = new BinaryReader(file);

            this.version_ = reader.ReadInt32();
        }

        protected override void SaveData(System.IO.Stream file)
        {
            BinaryWriter writer = new BinaryWriter(file);

            writer.Write(version_);
        }

        public int Version
        {
            get { return version_; }
        }
    }
}
