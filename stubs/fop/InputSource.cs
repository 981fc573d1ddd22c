// Stand-in for SAX's org.xml.sax.InputSource (IKVM class library): holds the byte stream it is given.
using java.io;

namespace org.xml.sax
{
	public class InputSource
	{
		internal InputStream byteStream_;

		public InputSource(InputStream byteStream)
		{
			this.byteStream_ = byteStream;
		}
	}
}
