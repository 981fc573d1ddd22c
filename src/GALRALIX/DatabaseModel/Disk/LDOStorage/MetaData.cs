/*
 * Base for a length-prefixed metadata block. Save writes Length as a 4-byte Int32 and then lets
 * the subclass write its body. Load reads that prefix into Length before the subclass reads its
 * body.
 */
using System.IO;

namespace GALRALIX.DatabaseModel.Disk.LDOStorage
{
    public abstract class MetaData
    {
        private int length_;

        public int Length
        {
            get { return length_; }
            set { length_ = value; }
        }

        public int FullLength
        {
            // Adds the 4 bytes of the Int32 length prefix to the body length.
            get { return length_ + 4; }
        }


        protected abstract void SaveData(System.IO.Stream file);
        protected abstract void LoadData(System.IO.Stream file);

        public void Save(System.IO.Stream file)
        {
            BinaryWriter writer = new BinaryWriter(file);

            writer.Write(this.Length);

            SaveData(file);
        }

        public void Load(System.IO.Stream file)
        {
            BinaryReader reader = new BinaryReader(file);

            this.Length = reader.ReadInt32();

            LoadData(file);
        }
    }
}
