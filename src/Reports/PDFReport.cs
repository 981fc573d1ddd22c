/*
 * Produces a PDF from an XML file in two stages: an XSL transform writes an XSL-FO file beside the
 * output, then Apache FOP renders that file to PDF. SetConfiguration stores the paths and reads
 * the FOP configuration, so it must be called before Generate. CreatePDF sets the intermediate
 * file name, which GenerateFOFile writes and GeneratePDFFile reads and then deletes.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Diagnostics;
using java.io;
using org.apache.fop.apps;
using org.apache.fop.configuration;
using org.apache.avalon.framework;

namespace Reports
{
	public class PDFReport : IReport
	{
		private const string foExt_ = ".fo";
		private ConfigurationReader reader_ = null;
		private string xslFile_ = String.Empty;
		private	string xmlFile_ = String.Empty;
		private	string pdfFile_ = String.Empty;
		private string foFile_ = String.Empty;

		public PDFReport()
		{}

		#region IReport Members
		
		public void SetConfiguration(string xslFile, string xmlFile, string pdfFile, string configPath)
		{
			this.xslFile_ = xslFile;
			this.xmlFile_ = xmlFile;
			this.pdfFile_ = pdfFile;
			LoadConfiguration(configPath);
		}
		
		public void Generate()
		{
			CreatePDF();
		}
		
		#endregion

		#region Private Members

		private void CreatePDF()
		{
			// The extension is appended to the full PDF path, so "out.pdf" gives "out.pdf.fo" in
			// the same directory.
			this.foFile_ = this.pdfFile_ + PDFReport.foExt_;
			this.GenerateFOFile();
			this.GeneratePDFFile();
		}

		/// <summary>
		/// Reads the FOP configuration file at configPath through a Java input stream. Any failure
		/// is traced with the path and rethrown, and the stream is closed either way.
		/// </summary>
		private void LoadConfiguration(string configPath)
		{
			FileInputStream istr = null;
			org.xml.sax.InputSource input = null;

			try
			{
				istr = new FileInputStream(configPath);
				input = new org.xml.sax.InputSource(istr);
				this.reader_ = new ConfigurationReader(input);
				this.reader_.start();
			}
			catch(FOPException fopExc)
			{
				Trace.WriteLine(String.Format("<EXCEPTION>: LoadConfiguration. FOPException: {0}", fopExc.Message));
				Trace.WriteLine("LoadConfiguration: configPath = ", configPath);
				throw;
			}
			catch(Exception exc)
			{
				Trace.WriteLine(String.Format("<EXCEPTION>: LoadConfiguration. System.Exception: {0}, Stack Trace = {1}", exc.Message, exc.StackTrace));
				Trace.WriteLine("LoadConfiguration: configPath = ", configPath);
				throw;
			}
			finally
			{
				if(istr != null)
					istr.close();
			}
		}
	
		private void GenerateFOFile()
		{
			System.Xml.Xsl.XslTransform xslTransform = new XslTransform();
			xslTransform.Load(this.xslFile_);
			// Writes the transform result to foFile_, which GeneratePDFFile then opens.
			xslTransform.Transform(this.xmlFile_, this.foFile_);
		}
		
		private void GeneratePDFFile()
		{
			FileInputStream foStream = null;
			OutputStream pdfStream = null;

			try
			{
				foStream = new FileInputStream(this.foFile_);
				pdfStream = new BufferedOutputStream(new FileOutputStream(this.pdfFile_));
				org.xml.sax.InputSource foInput = new org.xml.sax.InputSource(foStream);
				// The driver reads the FO input and writes rendered output to the buffered PDF
				// stream.
				Driver pdfDriver = new Driver(foInput, pdfStream);
				pdfDriver.setRenderer(org.apache.fop.apps.Driver.RENDER_PDF);
				System.GC.Collect();
				pdfDriver.run();
				// Pushes buffered bytes to the PDF file before the finally block closes the
				// streams.
				pdfStream.flush();
			}
			catch(FOPException fopExc)
			{
				Trace.WriteLine(String.Format("<EXCEPTION>: GeneratePDFFile. FOPException: {0}", fopExc.Message));
				Trace.WriteLine("GeneratePDFFile: foFile_ = ", foFile_);
				Trace.WriteLine("GeneratePDFFile: pdfFile_ = ", pdfFile_);
				throw;
			}
			catch(Exception exc)
			{
				Trace.WriteLine(String.Format("<EXCEPTION>: GeneratePDFFile. System.Exception: {0}, Stack Trace = {1}", exc.Message, exc.StackTrace));
				Trace.WriteLine("GeneratePDFFile: foFile_ = ", foFile_);
				Trace.WriteLine("GeneratePDFFile: pdfFile_ = ", pdfFile_);
				throw;
			}
			finally
			{
				if(pdfStream != null)
					pdfStream.close();
				if(foStream != null)
					foStream.close();

				// The FO file is deleted on success and failure alike, after both streams are
				// closed so it is no longer held open.
				DeleteTemporaryFiles();
			}
		}

		private void DeleteTemporaryFiles()
		{
			try
			{
				if(System.IO.File.Exists(this.foFile_))
					System.IO.File.Delete(this.foFile_);
			}
			catch(Exception)
			{
				throw;
			}
		}

		#endregion
	}
}
