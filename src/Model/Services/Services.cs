namespace Model.Services
{
	/// <summary>
	/// The services of a storage model. Subclasses create each one on first access.
	/// </summary>
	public abstract class Services
	{
		#region Fields
		protected HashManager hashManager_ = null;
		protected Updater updater_ = null;
		private OperationsManager operationsManager_ = new OperationsManager();
		#endregion

		public abstract HashManager HashManager { get; }
		public abstract Updater Updater { get; }

		/// <summary>
		/// Reports the progress of long operations to whoever listens.
		/// </summary>
		public OperationsManager OperationsManager
		{
			get { return operationsManager_; }
		}
	}
}
