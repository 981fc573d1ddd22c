namespace Model.Data.Components
{
	public abstract class IComponent
	{
		//Call it when you accept changes done in Rollback() or during the work.
		public abstract void Commit();
		/// <summary>
		/// Declared without a body here. What gets undone is up to each implementation.
		/// </summary>
		public abstract void Rollback();
	}
}
