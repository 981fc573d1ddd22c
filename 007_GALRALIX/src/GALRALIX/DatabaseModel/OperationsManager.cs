namespace GALRALIX.DatabaseModel
{
	/// <summary>
	/// Hands the progress messages of long operations (resource keys) to whoever shows them.
	/// </summary>
	public class OperationsManager
	{
		public delegate void SetMessageEventHandler(string message);
		public event SetMessageEventHandler SetMessage;

		public void OnSetMessage(string message)
		{
			if (SetMessage != null)
				SetMessage(message);
		}
	}
}
