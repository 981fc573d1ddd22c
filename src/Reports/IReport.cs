/*
 * Report generators take their file paths first, then Generate.
 */
namespace Reports
{
	public interface IReport
	{
		void SetConfiguration(string xslFile, string xmlFile, string outputFile, string configPath);
		void Generate();
	}
}
