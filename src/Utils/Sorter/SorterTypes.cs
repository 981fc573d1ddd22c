/*
 * Contracts for reporting progress and for aborting or skipping a task.
 */
namespace Utils.Sorter
{
	public interface IProgressObserver
	{
		void OnProgress(long processedBytes, int processedItems);
	}
	
	public interface ISorterTaskManager
	{
		void Abort();
		void Skip();
		bool CheckSkip();
	}
}
