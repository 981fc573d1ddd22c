/*
 * Turns an XML file into an HTML output file with an XSL stylesheet. SetConfiguration stores the
 * paths and must run before Generate, which loads the stylesheet and writes the result.
 */
using System;
using System.Xml.Xsl;
using System.Xml.XPath;

namespace Reports
{
	internal class HTMLReport : IReport
	{
		private string	xslFile_ = String.Empty;
		private	string	xmlFile_ = String.Empty;
		private	string	htmlFile_ = String.Empty;
		private	string	htmlDirName_ = String.Empty;

		public HTMLReport()
		{}

		#region IReport Members
		
		/// <summary>
		/// configPath is ignored here.
		/// </summary>
		public void SetConfiguration(string xslFile, string xmlFile, string htmlFile, string configPath)
		{
			this.xslFile_ = xslFile;
			this.xmlFile_ = xmlFile;
			this.htmlFile_ = htmlFile;
		}
		
		public void Generate()
		{
			XslTransform xslTransform = new XslTransform();
			xslTransform.Load(this.xslFile_);
			xslTransform.Transform(this.xmlFile_, this.htmlFile_, null);
		}
		#endregion
	}
}
