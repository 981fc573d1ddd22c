// Stand-in for Apache FOP's org.apache.fop.configuration.ConfigurationReader (IKVM-compiled FOP):
// reads the user configuration file and keeps it for the Driver, as FOP keeps its configuration statically.
using System.Xml;
using java.io;
using org.apache.fop.apps;
using org.xml.sax;

namespace org.apache.fop.configuration
{
	public class ConfigurationReader
	{
		/// <summary>
		/// The configuration file read last; Driver hands it to the fop command.
		/// </summary>
		internal static string file_ = null;

		private InputSource source_;

		public ConfigurationReader(InputSource source)
		{
			this.source_ = source;
		}

		/// <summary>
		/// Throws FOPException when the configuration is not well-formed XML.
		/// </summary>
		public void start()
		{
			try
			{
				new XmlDocument().Load(this.source_.byteStream_.stream_);
			}
			catch(XmlException exc)
			{
				throw new FOPException(exc.Message);
			}
			FileInputStream file = this.source_.byteStream_ as FileInputStream;
			ConfigurationReader.file_ = file != null ? file.name_ : null;
		}
	}
}
