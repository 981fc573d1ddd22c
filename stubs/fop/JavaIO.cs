// Stand-in for the java.io streams of the IKVM class library (the members PDFReport calls),
// each kept over a .NET stream.
using System.IO;

namespace java.io
{
	public abstract class InputStream
	{
		internal Stream stream_;

		public void close()
		{
			this.stream_.Close();
		}
	}

	public class FileInputStream : InputStream
	{
		internal string name_;

		public FileInputStream(string name)
		{
			this.stream_ = new FileStream(name, FileMode.Open, FileAccess.Read);
			this.name_ = name;
		}
	}

	public abstract class OutputStream
	{
		internal Stream stream_;

		public void flush()
		{
			this.stream_.Flush();
		}

		public void close()
		{
			this.stream_.Close();
		}
	}

	/// <summary>
	/// Opens and truncates the file at once, as Java does.
	/// </summary>
	public class FileOutputStream : OutputStream
	{
		public FileOutputStream(string name)
		{
			this.stream_ = new FileStream(name, FileMode.Create, FileAccess.Write);
		}
	}

	/// <summary>
	/// Closing it flushes and closes the stream it wraps.
	/// </summary>
	public class BufferedOutputStream : OutputStream
	{
		public BufferedOutputStream(OutputStream output)
		{
			this.stream_ = new BufferedStream(output.stream_);
		}
	}
}
