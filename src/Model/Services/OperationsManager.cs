namespace Model.Services
{
	public enum ProgressMessageLevel
	{
		ShowAlways = 0,
		/// <summary>
		/// Shown only when debug output is on.
		/// </summary>
		ShowAtDebugLevel = 1
	}

	/// <summary>
	/// Progress of a long operation: each On* method raises its event for the listeners (a
	/// progress bar, for example); with none attached nothing happens.
	/// </summary>
	public class OperationsManager
	{
		#region Events
		public delegate void InitProgressEventHandler(int maximum);
		public delegate void SetProgressEventHandler(int value);
		/// <param name="message">Resource key of the message</param>
		public delegate void SetMessageEventHandler(string message, ProgressMessageLevel level);

		public event InitProgressEventHandler InitProgress;
		public event SetProgressEventHandler SetProgress;
		public event SetMessageEventHandler SetMessage;
		#endregion

		public void OnInitProgress(int maximum)
		{
			if (InitProgress != null)
				InitProgress(maximum);
		}

		public void OnSetProgress(int value)
		{
			if (SetProgress != null)
				SetProgress(value);
		}

		public void OnSetMessage(string message)
		{
			OnSetMessage(message, ProgressMessageLevel.ShowAlways);
		}

		public void OnSetMessage(string message, ProgressMessageLevel level)
		{
			if (SetMessage != null)
				SetMessage(message, level);
		}
	}
}
