/*
 * Maps a ReportType value to a new IReport implementation. The static Create builds a plain
 * Creator and passes it to the protected Create, which switches on the type and calls one of the
 * virtual factory methods. Derived classes can override those methods to supply other report
 * classes.
 */
namespace Reports
{
	public enum ReportType
	{
        Undefined = 0,
		HTML = 1,
		PDF,
        RTF,
        TXT, 
        CSV,
        EXCEL,
        XML
	}

	public class Creator
	{
		#region public members

		public static IReport Create(ReportType reportType)
		{
			Creator creator = new Creator();
			return creator.Create(creator, reportType);
		}

		#endregion

		#region protected members

		protected IReport Create(Creator creator, ReportType reportType)
		{
			IReport newReport = null;
			// Undefined, RTF, EXCEL and any value outside the enum match no case, so null is
			// returned.
			switch(reportType)
			{
				case ReportType.PDF:
					newReport = creator.CreatePDFReport();
					break;
				case ReportType.HTML:
					newReport = creator.CreateHTMLReport();
					break;
				case ReportType.TXT:
					newReport = creator.CreateTXTReport();
					break;
				case ReportType.CSV:
					newReport = creator.CreateCSVReport();
					break;
				case ReportType.XML:
					newReport = creator.CreateXMLReport();
					break;
			}
		
			return newReport;
		}

		#endregion

		#region virtual members

		protected virtual IReport CreatePDFReport()
		{
			return new PDFReport();
		}

		protected virtual IReport CreateHTMLReport()
		{
			return new HTMLReport();
		}

		protected virtual IReport CreateTXTReport()
		{
			return new HTMLReport();
		}

		protected virtual IReport CreateCSVReport()
		{
			return new HTMLReport();
		}

		protected virtual IReport CreateXMLReport()
		{
			return new XMLReport();
		}

		#endregion
	}
}
