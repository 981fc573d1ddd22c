/*
 * Wraps a storage.dll stream handle as a .NET stream that can only be read forward. Length asks
 * the library for the stream's statistics. Read copies what the library delivers into the caller's
 * buffer and advances a position that is kept on the managed side. Close releases the handle once.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace GALRALIX.DatabaseModel.Storage.Ole2.Linux
{
	/// <summary>
	/// A read-only .NET stream over a storage.dll stream handle; storage.dll has no seek and no
	/// write.
	/// </summary>
	public class Stream : System.IO.Stream
	{
		private IntPtr stream = IntPtr.Zero;
		/// <summary>
		/// The only record of the position: there is no seek, so this is the total of bytes
		/// returned by Read.
		/// </summary>
		private long position = 0;

		public Stream(IntPtr stream)
		{
			this.stream = stream;
		}

		public override bool CanRead
		{
			get { return true; }
		}

		public override bool CanSeek
		{
			get { return false; }
		}

		public override bool CanWrite
		{
			get { return false; }
		}

		public override long Length
		{
			get
			{
				STATSTG statstg;
				// STATFLAG_NONAME asks for statistics without the element name; only cbSize is
				// used.
				Import.Stream.Stat(stream, out statstg, 1/*STATFLAG_NONAME*/);
				return statstg.cbSize;
			}
		}

		public override long Position
		{
			get { return position; }
			set { throw new NotSupportedException(); }
		}

		public override void Flush()
		{
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			// storage.dll fills a fresh array of count bytes and writes the number of bytes
			// actually read into the 4-byte native cell. Only that many bytes are copied to buffer
			// at offset.
			byte[] data = new byte[count];
			IntPtr readed = Marshal.AllocHGlobal(4);
			try
			{
				Import.Stream.Read(stream, data, count, readed);
				int result = Marshal.ReadInt32(readed);
				Array.Copy(data, 0, buffer, offset, result);
				// Example: count 4 with 3 bytes left gives result 3, so buffer[offset..offset+2]
				// is filled and position grows by 3.
				position += result;
				return result;
			}
			finally
			{
				Marshal.FreeHGlobal(readed);
			}
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new NotSupportedException();
		}

		public override void SetLength(long value)
		{
			throw new NotSupportedException();
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			throw new NotSupportedException();
		}

		public override void Close()
		{
			// The handle is zeroed after closing, so a second Close does not close it again.
			if (stream != IntPtr.Zero)
			{
				Import.Stream.Close(stream);
				stream = IntPtr.Zero;
			}
			base.Close();
		}
	}
}
