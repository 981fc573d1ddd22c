/*
 * A Creator whose HTML reports are HTMLReportDS objects; static Create makes an instance and
 * passes it, with the report type, to the base Create.
 */
using Reports;

namespace Export
{
    public class CreatorDS : Creator
    {
        public CreatorDS()
            : base()
        {
        }

        public static IReport Create(ReportType reportType)
        {
            CreatorDS creatorDS = new CreatorDS();
            return creatorDS.Create(creatorDS, reportType);
        }

        protected override IReport CreateHTMLReport()
        {
            return new HTMLReportDS();
        }
    }
}
