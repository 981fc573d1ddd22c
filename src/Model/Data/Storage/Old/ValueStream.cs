/*
 * A Stream over a Value's content that takes one OpenStream reference when created and gives it
 * back in Close, forwarding every other member to the Value's shared stream.
 */
using System.IO;
using GALRALIX.DatabaseModel.Database;

namespace Model.Data.Storage.Old
{
    class ValueStream : Stream
    {
        private Value value_;

        public ValueStream(Value value)
        {
            value_ = value;
            // Value.OpenStream rewinds an already open stream, so creating a second ValueStream on
            // the same Value moves the position of the first; both read through one stream.
            value_.OpenStream();
        }

        public override void Close()
        {
            // Gives back this wrapper's reference; the underlying stream closes only when the last
            // reference on the Value is given back.
            value_.CloseStream();
            base.Close();
        }


        public override bool CanRead
        {
            get { return value_.Stream.CanRead; }
        }

        public override bool CanSeek
        {
            get { return value_.Stream.CanSeek; }
        }

        public override bool CanWrite
        {
            get { return value_.Stream.CanWrite; }
        }

        public override void Flush()
        {
            value_.Stream.Flush();
        }

        public override long Length
        {
            get { return value_.Stream.Length; }
        }

        public override long Position
        {
            get
            {
                return value_.Stream.Position;
            }
            set
            {
                value_.Stream.Position = value;
            }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return value_.Stream.Read(buffer, offset, count);
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return value_.Stream.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            value_.Stream.SetLength(value);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            value_.Stream.Write(buffer, offset, count);
        }
    }
}
