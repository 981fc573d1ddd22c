// Stand-in for Apache FOP's org.apache.fop.apps.Driver (IKVM-compiled FOP): pipes the FO input
// through Debian's fop command (Apache FOP 2.8) and writes the PDF it prints to the output stream.
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using java.io;
using org.apache.fop.configuration;
using org.xml.sax;

namespace org.apache.fop.apps
{
	public class Driver
	{
		public const int RENDER_PDF = 1;

		private InputSource source_;
		private OutputStream output_;
		private int renderer_ = 0;

		public Driver(InputSource source, OutputStream output)
		{
			this.source_ = source;
			this.output_ = output;
		}

		public void setRenderer(int renderer)
		{
			this.renderer_ = renderer;
		}

		/// <summary>
		/// Throws FOPException when fop fails; what it wrote by then stays in the output.
		/// </summary>
		public void run()
		{
			if(this.renderer_ != RENDER_PDF)
				throw new FOPException("Renderer not supported: " + this.renderer_);

			ProcessStartInfo info = new ProcessStartInfo("fop");
			if(ConfigurationReader.file_ != null)
				info.Arguments = "-c \"" + ConfigurationReader.file_ + "\" ";
			info.Arguments += "-fo - -pdf -";
			info.UseShellExecute = false;
			info.RedirectStandardInput = true;
			info.RedirectStandardOutput = true;
			info.RedirectStandardError = true;

			using(Process fop = Process.Start(info))
			{
				Task<string> errors = fop.StandardError.ReadToEndAsync();
				Task feed = Task.Run(() =>
				{
					try
					{
						this.source_.byteStream_.stream_.CopyTo(fop.StandardInput.BaseStream);
						fop.StandardInput.Close();
					}
					catch(IOException)
					{
						// fop stopped reading: it has failed, and its exit code tells.
					}
				});
				fop.StandardOutput.BaseStream.CopyTo(this.output_.stream_);
				feed.Wait();
				fop.WaitForExit();
				if(fop.ExitCode != 0)
					throw new FOPException(errors.Result.Trim());
			}
		}
	}
}
