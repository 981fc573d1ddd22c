/*
 * Maps System.IO.Stream calls onto an OLE32 IStream. The COM out-values (bytes read, new position,
 * size) go into native cells from AllocHGlobal, and each cell is freed in a finally. Position is
 * built on Seek, so reading it does not move the stream. Close releases the COM object once.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using IStream = System.Runtime.InteropServices.ComTypes.IStream;

namespace GALRALIX.DatabaseModel.Storage.Ole2.Windows
{
	/// <summary>
	/// A .NET stream over an OLE32 IStream.
	/// </summary>
	public class Stream : System.IO.Stream
	{
		private IStream stream;

		public Stream(IStream stream)
		{
			this.stream = stream;
		}

		public override bool CanRead
		{
			get { return true; }
		}

		public override bool CanSeek
		{
			get { return true; }
		}

		public override bool CanWrite
		{
			get { return true; }
		}

		public override long Length
		{
			get
			{
				// Eight bytes hold the 64-bit size that IStream_Size writes.
				IntPtr size = Marshal.AllocHGlobal(8);
				try
				{
					Ole32.IStream_Size(stream, size);
					return Marshal.ReadInt64(size);
				}
				finally
				{
					Marshal.FreeHGlobal(size);
				}
			}
		}

		public override long Position
		{
			// A seek of 0 from the current point returns the position without moving.
			get { return Seek(0, SeekOrigin.Current); }
			set { Seek(value, SeekOrigin.Begin); }
		}

		public override void Flush()
		{
		}

		public override void SetLength(long value)
		{
			stream.SetSize(value);
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			// With offset 0 the data goes straight into buffer. Otherwise a temporary array of
			// count bytes is read and then copied. Example: offset 10 and result 4 fill
			// buffer[10..13].
			byte[] data = (offset == 0) ? buffer : new byte[count];
			IntPtr readed = Marshal.AllocHGlobal(4);
			try
			{
				// The IStream writes the number of bytes actually read into the 4-byte cell. That
				// number can be below count at the end of the stream.
				stream.Read(data, count, readed);
				int result = Marshal.ReadInt32(readed);
				if (offset != 0)
					Array.Copy(data, 0, buffer, offset, result);
				return result;
			}
			finally
			{
				Marshal.FreeHGlobal(readed);
			}
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			// IStream.Write takes no offset, so a nonzero offset copies the count bytes from there
			// into a new array.
			byte[] data = buffer;
			if (offset != 0)
			{
				data = new byte[count];
				Array.Copy(buffer, offset, data, 0, count);
			}
			// IntPtr.Zero asks for no written-byte count.
			stream.Write(data, count, IntPtr.Zero);
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			// Receives the new 64-bit position, which Seek returns.
			IntPtr position = Marshal.AllocHGlobal(8);
			try
			{
				// SeekOrigin has the values of STREAM_SEEK_SET, _CUR and _END.
				stream.Seek(offset, (int)origin, position);
				return Marshal.ReadInt64(position);
			}
			finally
			{
				Marshal.FreeHGlobal(position);
			}
		}

		/// <summary>
		/// Frees the COM object; a second call does nothing.
		/// </summary>
		public override void Close()
		{
			// The field is set to null after release, so a second Close does nothing.
			if (stream != null)
			{
				Marshal.ReleaseComObject(stream);
				stream = null;
			}
			base.Close();
		}
	}
}
