/*
 * Implements IReport with empty members, so configuring and generating an XML report writes
 * nothing.
 */
using System.Xml.Xsl;
using System.Xml.XPath;

namespace Reports
{
	internal class XMLReport : IReport
	{
		public XMLReport()
		{}

		#region IReport Members
		
		public void SetConfiguration(string xslFile, string xmlFile, string htmlFile, string configPath)
		{
		}
		
		public void Generate()
		{
		}
		
		#endregion
	}
}
