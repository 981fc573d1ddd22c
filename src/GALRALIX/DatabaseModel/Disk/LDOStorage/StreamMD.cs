/*
 * Reads and writes the header through MetaData's LoadData and SaveData as one Int64, which
 * BinaryWriter stores little-endian.
 */
using System.IO;

namespace GALRALIX.DatabaseModel.Disk.LDOStorage
{
    /// <summary>
    /// Header of a sub-stream: the Int64 length of its body.
    /// </summary>
    public class StreamMD : MetaData
    {
        private long streamLength_ = 0;

        public StreamMD()
        {
            // Eight bytes, the size of the one Int64 that SaveData writes.
            Length = 8;
        }

        protected override void LoadData(System.IO.Stream file)
        {
            // Left undisposed, because disposing a BinaryReader closes the file it wraps.
            BinaryReader reader = new BinaryReader(file);

            this.streamLength_ = reader.ReadInt64();
        }

        protected override void SaveData(System.IO.Stream file)
        {
            BinaryWriter writer = new BinaryWriter(file);

            writer.Write(streamLength_);
        }

        public long StreamLength
        {
            get { return streamLength_; }
            set { streamLength_ = value; }
        }
    }
}
