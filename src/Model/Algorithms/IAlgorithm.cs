/*
 * Abstract base for algorithms that report start, finish and abort through events, with Abort
 * supplied by each subclass.
 */
namespace Model.Algorithms
{
	public abstract class IAlgorithm
	{
		#region Events
		//Fires when algorithm start
		public delegate void StartEventHandler();

		//Fires when algorithm finish
		public delegate void FinishEventHandler();

		//Fires when algorithm abort
		public delegate void AbortEventHandler();

		public event StartEventHandler	Started = null;
		public event FinishEventHandler Finished = null;
		public event AbortEventHandler	Aborted = null;
		#endregion

		#region In Interface
		public abstract void Abort();
		#endregion

		#region Internals
		/// <summary>
		/// Each On method raises its event only when a handler is attached, so calling it with no
		/// subscribers does nothing.
		/// </summary>
		public void OnStarted()
		{
			if (Started != null)
				Started();
		}

		public void OnFinished()
		{
			if (Finished != null)
				Finished();
		}

		public void OnAborted()
		{
			if (Aborted != null)
				Aborted();
		}
		#endregion
	}
}
